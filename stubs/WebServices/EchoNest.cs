// Stand-in for the Echo Nest web service: artist/profile with the images bucket, in the XML the app's EchoNest client parses.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// GET /echonest/api/v4/artist/profile?name=name&amp;bucket=images: the related images of an
    /// artist in Data/artistinfo.json; status code 5 (invalid parameter) when the artist is unknown.
    /// </summary>
    public sealed class EchoNest : IWebService
    {
        private readonly Dictionary<string, ArtistInfo> iArtists;

        public EchoNest(WebServicesData aData)
        {
            iArtists = ArtistInfo.Load(aData);
        }

        public string Prefix => "echonest";

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapGet("/api/v4/artist/profile", (HttpRequest aRequest) =>
            {
                if (!iArtists.TryGetValue(aRequest.Query["name"].ToString(), out ArtistInfo artist))
                {
                    return Reply(StatusCodes.Status400BadRequest, 5, "The Identifier specified does not exist: " + aRequest.Query["name"], null);
                }
                var images = aRequest.Query["bucket"] == "images"
                    ? new XElement("images", artist.Related.Select(i => new XElement("image", new XElement("url", ArtistInfo.Address(aRequest, Prefix, i)))))
                    : null;
                return Reply(StatusCodes.Status200OK, 0, "Success", new XElement("artist", new XElement("name", artist.Name), images));
            });
        }

        private static IResult Reply(int aStatus, int aCode, string aMessage, XElement aArtist)
        {
            var xml = new XElement("response",
                new XElement("status", new XElement("version", "4.2"), new XElement("code", aCode), new XElement("message", aMessage)),
                aArtist);
            return Results.Content(xml.ToString(), "text/xml", null, aStatus);
        }
    }
}
