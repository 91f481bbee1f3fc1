/*
 * Holds one artist read by Newtonsoft.Json, with the image and the biography built as
 * ArtistImageSet and Biography by their converters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Artist as deserialized from JSON; the id arrives as a number and is kept as text.
    /// </summary>
    public class Artist : IArtist
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("albums_count")]
        public uint AlbumsCount { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("image")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<ArtistImageSet>))]
        public IArtistImageSet Image { get; set; }

        /// <summary>
        /// Picture is a plain string, while Image holds the structured image set; the two come from
        /// separate keys.
        /// </summary>
        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("biography")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Biography>))]
        public IBiography Biography { get; set; }

        [JsonProperty("albums_as_primary_composer_count")]
        public uint AlbumsAsPrimaryComposerCount { get; set; }

        [JsonProperty("albums_as_primary_artist_count")]
        public uint AlbumsAsPrimaryArtistCount { get; set; }

        /// <summary>
        /// This get-only list starts empty and Json.NET fills this same instance, so it is never
        /// null and stays empty when the key is missing.
        /// </summary>
        [JsonProperty("similar_artist_ids")]
        public List<uint> SimilarArtistIds { get; } = new List<uint>();

        /// <summary>
        /// Null when favorited_at is absent or null.
        /// </summary>
        [JsonProperty("favorited_at")]
        public uint? FavouritedAt { get; set; }
    }
}
