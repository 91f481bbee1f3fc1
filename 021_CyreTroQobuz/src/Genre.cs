/*
 * Maps a genre object read by Newtonsoft.Json, binding each property to the snake-case JSON key
 * named in its attribute.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CyreTro.Qobuz
{
    public class Genre : IGenre
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("percent")]
        public double Percent { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Path is read as a list of 64-bit integers, so a non-numeric entry in the JSON array
        /// fails deserialization.
        /// </summary>
        [JsonProperty("path")]
        public List<long> Path { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }
    }
}
