// Stand-in for the maker's news feed: the app's notifications feed JSON, as the news feed client reads it.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// GET /newsfeed/feed.json?locale=...&amp;version=...: the feed of campaigns, each with its
    /// adverts, their messages by locale and their audience targets, from Data/newsfeed.json.
    /// Adverts carry every locale; the app picks the message.
    /// </summary>
    public sealed class Newsfeed : IWebService
    {
        private readonly JsonNode iFeed;

        public Newsfeed(WebServicesData aData)
        {
            iFeed = JsonNode.Parse(aData.ReadText("newsfeed.json"));
        }

        public string Prefix => "newsfeed";

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/feed.json", () => Results.Content(iFeed.ToJsonString(), "application/json"));
        }
    }
}
