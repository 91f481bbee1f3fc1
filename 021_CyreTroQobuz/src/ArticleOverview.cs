/*
 * Holds one purchasable article read from JSON, each property filled from the key named in its
 * attribute.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Purchasable article of a track or album as deserialized from JSON.
    /// </summary>
    public class ArticleOverview : IArticleOverview
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Price is a plain double and its currency sits apart in Currency, so prices in different
        /// currencies cannot be compared on Price alone.
        /// </summary>
        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
