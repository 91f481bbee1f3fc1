/*
 * Maps a playlist's JSON object through Newtonsoft.Json, using converters so that interface-typed
 * members can be filled. Duration and Description are post-processed on read: a negative duration
 * becomes zero, and HTML line breaks in the description become platform newlines.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    internal class Playlist : IPlaylist
    {
        /// <summary>
        /// Raw description as deserialized; only the Description getter formats it.
        /// </summary>
        string descriptionInternal;

        /// <summary>
        /// Json.NET cannot create an interface instance on its own, so this IPlaylistOwner property
        /// is read through the converter, which is given PlaylistOwner as its type argument.
        /// </summary>
        [JsonProperty("owner")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<PlaylistOwner>))]
        public IPlaylistOwner playlistOwner { get; set; }

        [JsonProperty("users_count")]
        public uint UsersCount { get; set; }

        [JsonProperty("images")]
        public List<string> Images { get; set; }

        [JsonProperty("images150")]
        public List<string> Images150 { get; set; }

        [JsonProperty("images300")]
        public List<string> Images300 { get; set; }

        [JsonProperty("is_collaborative")]
        public Boolean IsCollaborative { get; set; }

        [JsonProperty("created_at")]
        public uint CreatedAt { get; set; }

        /// <summary>
        /// Json.NET reads this private member because it carries JsonProperty; it is signed so that
        /// a negative JSON duration still deserializes.
        /// </summary>
        [JsonProperty("duration")]
        int DurationInternal { get; set; }

        /// <summary>
        /// Clamps to zero before the unsigned cast: -5 gives 0 and 240 gives 240, so a negative
        /// value never wraps to a huge uint.
        /// </summary>
        public uint Duration => (uint)(DurationInternal > 0 ? DurationInternal : 0);

        [JsonProperty("updated_at")]
        public uint UpdatedAt { get; set; }

        [JsonProperty("published_from")]
        public uint PublishedFrom { get; set; }

        [JsonProperty("published_to")]
        public uint PublishedTo { get; set; }

        /// <summary>
        /// ItemConverterType applies the converter to each list element rather than to the list
        /// itself.
        /// </summary>
        [JsonProperty("genres", ItemConverterType = typeof(ConcreteTypeJsonConverter<Genre>))]
        public List<IGenre> Genres { get; set; }

        [JsonProperty("tracks_count")]
        public uint NumberOfTracks { get; set; }

        [JsonProperty("public_at")]
        public uint PublicAt { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is_public")]
        public Boolean IsPublic { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("is_featured")]
        public Boolean IsFeatured { get; set; }

        [JsonProperty("description")]
        public string Description
        {
            // Formatting runs on every read and leaves the stored value unchanged.
            get => FormatDescription(descriptionInternal);
            set => descriptionInternal = value;
        }

        /// <summary>
        /// Null or text without "&lt;br&gt;" is returned as is. Otherwise CR and LF are stripped
        /// first and then each "&lt;br&gt;" becomes Environment.NewLine. For example,
        /// "a\r\n&lt;br&gt;b" becomes "a", NewLine, "b". Reversing the order would strip the
        /// newlines just inserted.
        /// </summary>
        string FormatDescription(string description)
        {
            if(description != null && description.Contains("<br>"))
            {
                description = description
                    .Replace("\r", string.Empty)
                    .Replace("\n", string.Empty)
                    .Replace("<br>", Environment.NewLine);
            }

            return description;
        }

        [JsonProperty("image_rectangle")]
        public List<string> PlaylistHeaderImages { get; set; }
    }
}
