// Stand-in for the maker's feed override document, which the app downloads from the address in its FeedOverride setting.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// GET /feed/overrides.json: a feed override document that points the app's update feed, ticket,
    /// news feed and registration endpoints at these stand-ins, on the address the request came to.
    /// Endpoints it leaves out keep the app's built-in ones.
    /// </summary>
    public sealed class Feed : IWebService
    {
        public string Prefix => "feed";

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/overrides.json", (HttpRequest aRequest) =>
            {
                string host = $"{aRequest.Scheme}://{aRequest.Host}/";
                var overrides = new JsonObject
                {
                    ["Version"] = 2,
                    ["AutoUpdateEndpoint"] = host + "updates/applications/kazoo/updates.json",
                    ["TicketingEndpoint"] = host + "tickets/ticket-requests",
                    ["NewsfeedEndpoint"] = host + "newsfeed/feed.json",
                    ["RegistrationServiceEndpoint"] = host + "registration/api/product-registrations/",
                    ["RegistrationServiceRegisterEndpoint"] = host + "registration/api/product-registrations/register",
                };
                return Results.Content(overrides.ToJsonString(), "application/json");
            });
        }
    }
}
