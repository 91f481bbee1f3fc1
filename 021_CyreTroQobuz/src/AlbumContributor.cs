/*
 * Holds one contributor embedded in album JSON, each property filled from the key named in its
 * attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Artist or composer embedded in an album, as deserialized from JSON.
    /// </summary>
    public class AlbumContributor : IAlbumContributor
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("albums_count")]
        public long AlbumsCount { get; set; }

        [JsonProperty("picture")]
        public object Picture { get; set; }

        [JsonProperty("albums_as_primary_artist_count")]
        public uint AlbumsAsPrimaryArtistCount { get; set; }

        /// <summary>
        /// The list has no setter and starts empty, so Json.NET adds the JSON's ids to this
        /// instance instead of replacing it; without the key it stays empty and is never null.
        /// </summary>
        [JsonProperty("similar_artist_ids")]
        public List<uint> SimilarArtistIds { get; } = new List<uint>();
    }
}
