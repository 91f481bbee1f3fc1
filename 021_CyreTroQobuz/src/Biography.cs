using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Artist biography as deserialized from JSON.
    /// </summary>
    public class Biography : IBiography
    {
        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }
    }
}
