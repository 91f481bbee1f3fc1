// Stand-in for the maker's application update feed, which ohAutoUpdate reads (stubs/ohAutoUpdate).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// Serves each application's release list (seeded from Data/updates.json) at
    /// applications/{app}/updates.json, and each listed release's installer at applications/{app}/{version}.
    /// </summary>
    public sealed class UpdateFeed : IWebService
    {
        /// <summary>The release list of each application, by application name.</summary>
        private readonly JsonObject iFeeds;

        public UpdateFeed(WebServicesData aData)
        {
            iFeeds = JsonNode.Parse(aData.ReadText("updates.json")).AsObject();
        }

        public string Prefix => "updates";

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/applications/{app}/updates.json", (string app) =>
                iFeeds[app] is JsonArray releases ? Results.Text(releases.ToJsonString(), "application/json") : Results.NotFound());
            // the installer is a stand-in file naming the release
            aRoutes.MapGet("/applications/{app}/{version}", (string app, string version) =>
                iFeeds[app] is JsonArray releases && releases.Any(r => (string)r["Version"] == version)
                    ? Results.Bytes(Encoding.UTF8.GetBytes("installer of " + app + " " + version), "application/octet-stream")
                    : Results.NotFound());
        }
    }
}
