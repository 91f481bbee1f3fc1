// Stand-in web services: the artists that the artist-info stand-ins (LastFm, EchoNest) know.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace WebServices
{
    /// <summary>One artist of Data/artistinfo.json. Image paths are relative to the service answering.</summary>
    public sealed class ArtistInfo
    {
        public string Name { get; set; }
        public string Summary { get; set; }
        /// <summary>Profile images by size name (small ... mega).</summary>
        public Dictionary<string, string> Images { get; set; }
        /// <summary>Further pictures of the artist.</summary>
        public List<string> Related { get; set; }

        /// <summary>The artists of the data file, by name ignoring case.</summary>
        public static Dictionary<string, ArtistInfo> Load(WebServicesData aData)
        {
            return JsonSerializer.Deserialize<List<ArtistInfo>>(aData.ReadText("artistinfo.json"))
                .ToDictionary(a => a.Name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>An image path as an address under the service's prefix on this host.</summary>
        public static string Address(HttpRequest aRequest, string aPrefix, string aPath)
        {
            return aRequest.Scheme + "://" + aRequest.Host + "/" + aPrefix + "/" + aPath;
        }
    }
}
