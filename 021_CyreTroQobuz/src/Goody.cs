/*
 * Maps a JSON object with an id, a file format id, a name, a description and two URLs, each bound
 * by its JsonProperty key.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class Goody : IGoody
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("file_format_id")]
        public long FileFormatId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Url and OriginalUrl come from separate JSON keys and are stored as plain strings, with
        /// no parsing or validation.
        /// </summary>
        [JsonProperty("original_url")]
        public string OriginalUrl { get; set; }
    }
}
