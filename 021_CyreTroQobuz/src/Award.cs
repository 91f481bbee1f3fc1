/*
 * Holds one award given to an album, as read from JSON, naming both the award and the publication
 * that gave it, each by slug, id and name.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Award given to an album, as deserialized from JSON.
    /// </summary>
    public class Award : IAward
    {
        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("award_slug")]
        public string AwardSlug { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// AwardedAt is a plain long, so a missing key reads as 0.
        /// </summary>
        [JsonProperty("awarded_at")]
        public long AwardedAt { get; set; }

        [JsonProperty("award_id")]
        public long AwardId { get; set; }

        [JsonProperty("publication_id")]
        public long PublicationId { get; set; }

        [JsonProperty("publication_name")]
        public string PublicationName { get; set; }

        [JsonProperty("publication_slug")]
        public string PublicationSlug { get; set; }
    }
}
