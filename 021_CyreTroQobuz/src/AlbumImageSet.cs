using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Album cover URLs as deserialized from JSON; Images lists them small, large, then back,
    /// including missing ones as null.
    /// </summary>
    public class AlbumImageSet : IAlbumImageSet
    {
        [JsonProperty("small")]
        public string Small { get; set; }

        [JsonProperty("large")]
        public string Large { get; set; }

        [JsonProperty("back")]
        public string Back { get; set; }

        public IEnumerable<string> Images => new[] { Small, Large, Back };
    }
}
