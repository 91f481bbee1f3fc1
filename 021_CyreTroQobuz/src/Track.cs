/*
 * Holds one track as deserialized by Json.NET, and each JsonProperty attribute maps a response key
 * to a property. Interface-typed members carry ConcreteTypeJsonConverter attributes that name a
 * concrete class, because Json.NET cannot instantiate an interface on its own. Lists use
 * ItemConverterType so that each element gets that converter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz
{
    public class Track : ITrack, IStreamable
    {
        [JsonProperty("maximum_bit_depth")]
        public uint MaxBitDepth { get; set; }

        [JsonProperty("copyright")]
        public string Copyright { get; set; }

        [JsonProperty("performers")]
        public string Performers { get; set; }

        [JsonProperty("audio_info")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<AudioInfo>))]
        public IAudioInfo AudioInfo { get; set; }

        [JsonProperty("performer")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<TrackContributor>))]
        public ITrackContributor Performer { get; set; }

        [JsonProperty("article_ids")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<ArticleIds>))]
        public IArticleIds ArticleIds { get; set; }

        /// <summary>
        /// The nested album becomes an Album object, reached through the IAlbum interface.
        /// </summary>
        [JsonProperty("album")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Album>))]
        public IAlbum Album { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET fills it with whatever token shape arrives, such as a
        /// JObject, a plain value or null.
        /// </summary>
        [JsonProperty("work")]
        public object Work { get; set; }

        [JsonProperty("composer")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<TrackContributor>))]
        public ITrackContributor Composer { get; set; }

        [JsonProperty("isrc")]
        public string Isrc { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Duration goes through NotNegativeJsonConverter instead of the default long parsing.
        /// </summary>
        [JsonProperty("duration")]
        [JsonConverter(typeof(NotNegativeJsonConverter))]
        public long Duration { get; set; }

        [JsonProperty("parental_warning")]
        public bool ParentalWarning { get; set; }

        [JsonProperty("track_number")]
        public uint TrackNumber { get; set; }

        [JsonProperty("maximum_channel_count")]
        public long MaximumChannelCount { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("media_number")]
        public long MediaNumber { get; set; }

        [JsonProperty("maximum_sampling_rate")]
        public double MaxSamplingRate { get; set; }

        /// <summary>
        /// The converter applies to each element rather than to the list, which yields
        /// ArticleOverview instances behind IArticleOverview.
        /// </summary>
        [JsonProperty("articles", ItemConverterType = typeof(ConcreteTypeJsonConverter<ArticleOverview>))]
        public List<IArticleOverview> Articles { get; set; }

        [JsonProperty("purchasable")]
        public bool Purchasable { get; set; }

        /// <summary>
        /// Nullable, so a JSON null or a missing key yields null; with a non-nullable uint,
        /// Json.NET would throw on null.
        /// </summary>
        [JsonProperty("purchased_at")]
        public uint? PurchasedAt { get; set; }

        [JsonProperty("previewable")]
        public bool Previewable { get; set; }

        [JsonProperty("sampleable")]
        public bool Sampleable { get; set; }

        [JsonProperty("downloadable")]
        public bool Downloadable { get; set; }

        [JsonProperty("displayable")]
        public bool Displayable { get; set; }

        [JsonProperty("purchasable_at")]
        public long PurchasableAt { get; set; }

        [JsonProperty("hires")]
        public bool HiRes { get; set; }

        [JsonProperty("hires_streamable")]
        public bool HiresStreamable { get; set; }

        [JsonProperty("hires_purchased")]
        public bool HiResPurchased { get; set; }

        [JsonProperty("favorited_at")]
        public uint? FavouritedAt { get; set; }

        /// <summary>
        /// Property names here differ from the keys: streamable maps to AllowStreaming and
        /// streamable_at to StreamStartDate, so match the response by key, not by name.
        /// </summary>
        [JsonProperty("streamable")]
        public bool AllowStreaming { get; set; }

        [JsonProperty("streamable_at")]
        public long StreamStartDate { get; set; }
    }
}
