// Stand-in for the Last.fm web service: artist.getInfo, in the XML the app's LastFm client parses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// GET /lastfm/2.0/?method=artist.getInfo&amp;artist=name: the biography summary and profile
    /// images of an artist in Data/artistinfo.json; error 6 when the artist is unknown, 3 for
    /// another method.
    /// </summary>
    public sealed class LastFm : IWebService
    {
        private readonly Dictionary<string, ArtistInfo> iArtists;

        public LastFm(WebServicesData aData)
        {
            iArtists = ArtistInfo.Load(aData);
        }

        public string Prefix => "lastfm";

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/2.0/", (HttpRequest aRequest) =>
            {
                // Only the method is checked and any api_key is ignored, while Last.fm refuses a
                // call that lacks a valid api_key.
                if (!string.Equals(aRequest.Query["method"], "artist.getInfo", StringComparison.OrdinalIgnoreCase))
                {
                    return Failed(3, "Invalid Method - No method with that name in this package");
                }
                if (!iArtists.TryGetValue(aRequest.Query["artist"].ToString(), out ArtistInfo artist))
                {
                    return Failed(6, "The artist you supplied could not be found");
                }
                var xml = new XElement("lfm", new XAttribute("status", "ok"),
                    new XElement("artist",
                        new XElement("name", artist.Name),
                        artist.Images.Select(i => new XElement("image", new XAttribute("size", i.Key), ArtistInfo.Address(aRequest, Prefix, i.Value))),
                        new XElement("bio", new XElement("summary", artist.Summary))));
                return Results.Content(xml.ToString(), "text/xml");
            });
        }

        private static IResult Failed(int aCode, string aMessage)
        {
            var xml = new XElement("lfm", new XAttribute("status", "failed"),
                new XElement("error", new XAttribute("code", aCode), aMessage));
            return Results.Content(xml.ToString(), "text/xml", null, StatusCodes.Status400BadRequest);
        }
    }
}
