/*
 * Defines the shape of an album record: catalogue details, contributors, artwork, audio limits,
 * release dates, availability flags and an optional nested page of tracks. Most members have
 * getters and setters, but PurchasedAt is get-only, so only the implementation sets it. Times come
 * in two forms: numeric fields such as CreatedAt, ReleasedAt and PurchasableAt, and nullable
 * DateTimeOffset release dates that may be absent.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Qobuz
{
    public interface IAlbum
    {
        /// <summary>
        /// Audio limits are spread over MaximumBitDepth, MaximumSamplingRate and
        /// MaximumChannelCount, with a text form in MaximumTechnicalSpecifications.
        /// </summary>
        uint MaximumBitDepth { get; set; }
        string Copyright { get; set; }
        string ProductUrl { get; set; }
        uint MediaCount { get; set; }
        double ProductSalesFactorsWeekly { get; set; }
        IAlbumContributor Artist { get; set; }
        List<string> GenresList { get; set; }
        long CreatedAt { get; set; }
        string Description { get; set; }
        long ReleasedAt { get; set; }
        double ProductSalesFactorsMonthly { get; set; }
        List<object> ReleaseTags { get; set; }
        string Title { get; set; }
        long Duration { get; set; }
        bool ParentalWarning { get; set; }
        List<IArtistsListElement> Artists { get; set; }
        long Popularity { get; set; }
        IGenre Genre { get; set; }
        string Catchline { get; set; }
        /// <summary>
        /// Id is a string while QobuzId is numeric; they are separate members with no link stated
        /// between them.
        /// </summary>
        string Id { get; set; }
        string Slug { get; set; }
        IAlbumImageSet Image { get; set; }
        /// <summary>
        /// ArticleIds maps string keys to numeric ids, whereas ITrack exposes a fixed IArticleIds
        /// object.
        /// </summary>
        Dictionary<string, long> ArticleIds { get; set; }
        IAlbumContributor Composer { get; set; }
        string Upc { get; set; }
        string ReleaseType { get; set; }
        IRecordLabel RecordLabel { get; set; }
        double ProductSalesFactorsYearly { get; set; }
        long QobuzId { get; set; }
        /// <summary>
        /// Version is typed as object, so callers must check its runtime type; ITrack.Version is a
        /// string.
        /// </summary>
        object Version { get; set; }
        List<IGoody> Goodies { get; set; }
        string Url { get; set; }
        string MaximumTechnicalSpecifications { get; set; }
        string RelativeUrl { get; set; }
        string ProductType { get; set; }
        List<IAward> Awards { get; set; }
        string Subtitle { get; set; }
        uint NumberOfTracks { get; set; }
        long MaximumChannelCount { get; set; }
        double MaximumSamplingRate { get; set; }
        List<IArticleOverview> Articles { get; set; }
        DateTimeOffset? ReleaseDateOriginal { get; set; }
        DateTimeOffset? ReleaseDateDownload { get; set; }
        DateTimeOffset? ReleaseDateStream { get; set; }
        uint? FavouritedAt { get; set; }
        bool Purchasable { get; set; }
        uint? PurchasedAt { get; }
        bool Streamable { get; set; }
        bool Previewable { get; set; }
        bool Sampleable { get; set; }
        bool Downloadable { get; set; }
        bool Displayable { get; set; }
        long PurchasableAt { get; set; }
        long StreamableAt { get; set; }
        bool HiRes { get; set; }
        bool HiResPurchased { get; set; }
        bool HiresStreamable { get; set; }
        /// <summary>
        /// Tracks is a paged set with offset, limit and total, so it may hold fewer entries than
        /// NumberOfTracks.
        /// </summary>
        ITracks Tracks { get; set; }
    }
}
