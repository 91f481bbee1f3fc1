/*
 * Holds one album's catalogue data as read by Newtonsoft.Json, each property filled from the JSON
 * key named in its attribute. A key absent from the JSON leaves its property at the default, so
 * numbers read 0, flags read false and references read null. Nested objects and list elements are
 * typed by interface, so the album, its tracks, artists, awards and articles arrive together as
 * one object graph.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Album as deserialized from JSON; the interface-typed members use converters that build the
    /// concrete classes.
    /// </summary>
    public class Album : IAlbum
    {
        [JsonProperty("maximum_bit_depth")]
        public uint MaximumBitDepth { get; set; }

        [JsonProperty("copyright")]
        public string Copyright { get; set; }

        [JsonProperty("product_url")]
        public string ProductUrl { get; set; }

        [JsonProperty("media_count")]
        public uint MediaCount { get; set; }

        [JsonProperty("product_sales_factors_weekly")]
        public double ProductSalesFactorsWeekly { get; set; }

        /// <summary>
        /// Artist and composer share the AlbumContributor class, so both carry the same set of
        /// fields.
        /// </summary>
        [JsonProperty("artist")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<AlbumContributor>))]
        public IAlbumContributor Artist { get; set; }

        [JsonProperty("genres_list")]
        public List<string> GenresList { get; set; }

        [JsonProperty("created_at")]
        public long CreatedAt { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("released_at")]
        public long ReleasedAt { get; set; }

        [JsonProperty("product_sales_factors_monthly")]
        public double ProductSalesFactorsMonthly { get; set; }

        /// <summary>
        /// The tags are kept as raw objects, so each element is whatever Json.NET makes of its JSON
        /// token, with no further typing.
        /// </summary>
        [JsonProperty("release_tags")]
        public List<object> ReleaseTags { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Duration is the only number read through its own converter, NotNegativeJsonConverter,
        /// instead of Json.NET's default reading of a long.
        /// </summary>
        [JsonProperty("duration")]
        [JsonConverter(typeof(NotNegativeJsonConverter))]
        public long Duration { get; set; }

        [JsonProperty("parental_warning")]
        public bool ParentalWarning { get; set; }

        /// <summary>
        /// ItemConverterType applies the converter to each element, so every artist in the list is
        /// built as ArtistsListElement while the list itself stays typed by interface.
        /// </summary>
        [JsonProperty("artists", ItemConverterType = typeof(ConcreteTypeJsonConverter<ArtistsListElement>))]
        public List<IArtistsListElement> Artists { get; set; }

        [JsonProperty("popularity")]
        public long Popularity { get; set; }

        [JsonProperty("genre")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Genre>))]
        public IGenre Genre { get; set; }

        [JsonProperty("catchline")]
        public string Catchline { get; set; }

        /// <summary>
        /// Two ids are kept: Id holds the id key as text, while QobuzId holds the qobuz_id number.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("image")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<AlbumImageSet>))]
        public IAlbumImageSet Image { get; set; }

        [JsonProperty("article_ids")]
        public Dictionary<string, long> ArticleIds { get; set; }

        [JsonProperty("composer")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<AlbumContributor>))]
        public IAlbumContributor Composer { get; set; }

        [JsonProperty("upc")]
        public string Upc { get; set; }

        [JsonProperty("release_type")]
        public string ReleaseType { get; set; }

        /// <summary>
        /// The JSON key is label while the property is named RecordLabel, so renaming the property
        /// does not change what is read.
        /// </summary>
        [JsonProperty("label")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<RecordLabel>))]
        public IRecordLabel RecordLabel { get; set; }

        [JsonProperty("product_sales_factors_yearly")]
        public double ProductSalesFactorsYearly { get; set; }

        [JsonProperty("qobuz_id")]
        public long QobuzId { get; set; }

        /// <summary>
        /// Version is typed object, so it keeps whatever value Json.NET reads for it, null
        /// included.
        /// </summary>
        [JsonProperty("version")]
        public object Version { get; set; }

        [JsonProperty("goodies", ItemConverterType = typeof(ConcreteTypeJsonConverter<Goody>))]
        public List<IGoody> Goodies { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("maximum_technical_specifications")]
        public string MaximumTechnicalSpecifications { get; set; }

        [JsonProperty("relative_url")]
        public string RelativeUrl { get; set; }

        [JsonProperty("product_type")]
        public string ProductType { get; set; }

        [JsonProperty("awards", ItemConverterType = typeof(ConcreteTypeJsonConverter<Award>))]
        public List<IAward> Awards { get; set; }

        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }

        /// <summary>
        /// tracks_count maps to NumberOfTracks, which holds the count as sent and is not derived
        /// from the Tracks property.
        /// </summary>
        [JsonProperty("tracks_count")]
        public uint NumberOfTracks { get; set; }

        [JsonProperty("maximum_channel_count")]
        public long MaximumChannelCount { get; set; }

        [JsonProperty("maximum_sampling_rate")]
        public double MaximumSamplingRate { get; set; }

        [JsonProperty("articles", ItemConverterType = typeof(ConcreteTypeJsonConverter<ArticleOverview>))]
        public List<IArticleOverview> Articles { get; set; }

        /// <summary>
        /// The three release dates are nullable, so a missing or null JSON value leaves them null
        /// rather than DateTimeOffset.MinValue.
        /// </summary>
        [JsonProperty("release_date_original")]
        public DateTimeOffset? ReleaseDateOriginal { get; set; }

        [JsonProperty("release_date_download")]
        public DateTimeOffset? ReleaseDateDownload { get; set; }

        [JsonProperty("release_date_stream")]
        public DateTimeOffset? ReleaseDateStream { get; set; }

        /// <summary>
        /// The favourite and purchase times are nullable unsigned numbers: they are null when the
        /// key is absent or null, and otherwise the value must fit a uint.
        /// </summary>
        [JsonProperty("favorited_at")]
        public uint? FavouritedAt { get; set; }

        [JsonProperty("purchasable")]
        public bool Purchasable { get; set; }

        [JsonProperty("purchased_at")]
        public uint? PurchasedAt { get; set; }

        [JsonProperty("streamable")]
        public bool Streamable { get; set; }

        [JsonProperty("previewable")]
        public bool Previewable { get; set; }

        [JsonProperty("sampleable")]
        public bool Sampleable { get; set; }

        [JsonProperty("downloadable")]
        public bool Downloadable { get; set; }

        [JsonProperty("displayable")]
        public bool Displayable { get; set; }

        /// <summary>
        /// PurchasableAt and StreamableAt are plain longs, so a missing key reads as 0, unlike the
        /// nullable times above.
        /// </summary>
        [JsonProperty("purchasable_at")]
        public long PurchasableAt { get; set; }

        [JsonProperty("streamable_at")]
        public long StreamableAt { get; set; }

        [JsonProperty("hires")]
        public bool HiRes { get; set; }

        [JsonProperty("hires_purchased")]
        public bool HiResPurchased { get; set; }

        [JsonProperty("hires_streamable")]
        public bool HiresStreamable { get; set; }

        /// <summary>
        /// Tracks is a single object rather than a list; it is built as Tracks and stays null when
        /// the JSON has no tracks key.
        /// </summary>
        [JsonProperty("tracks")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Tracks>))]
        public ITracks Tracks { get; set; }
    }
}
