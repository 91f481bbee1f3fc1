using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Article identifiers of a track as deserialized from JSON.
    /// </summary>
    public class ArticleIds : IArticleIds
    {
        [JsonProperty("lls")]
        public long Lls { get; set; }

        [JsonProperty("smr")]
        public long Smr { get; set; }

        [JsonProperty("sm2")]
        public long Sm2 { get; set; }
    }
}
