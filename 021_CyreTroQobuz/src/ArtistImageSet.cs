using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Artist picture URLs as deserialized from JSON; Images lists them from small to mega,
    /// including missing ones as null.
    /// </summary>
    public class ArtistImageSet : IArtistImageSet
    {
        [JsonProperty("small")]
        public string Small { get; set; }

        [JsonProperty("medium")]
        public string Medium { get; set; }

        [JsonProperty("large")]
        public string Large { get; set; }

        [JsonProperty("extralarge")]
        public string Extralarge { get; set; }

        [JsonProperty("mega")]
        public string Mega { get; set; }

        public IEnumerable<string> Images => new[] { Small, Medium, Large, Extralarge, Mega };
    }
}
