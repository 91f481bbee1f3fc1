/*
 * Describes a track record that takes its streaming fields from IStreamable and points back to its
 * album. Nearly all members are read-only; FavouritedAt and the inherited AllowStreaming and
 * StreamStartDate can be set.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface ITrack : IStreamable
    {
        uint MaxBitDepth { get; }
        string Copyright { get; }
        /// <summary>
        /// Performers is a single string and Performer a structured contributor; they are separate
        /// members.
        /// </summary>
        string Performers { get; }
        IAudioInfo AudioInfo { get; }
        ITrackContributor Performer { get; }
        /// <summary>
        /// This is a fixed object of three ids, whereas IAlbum.ArticleIds is a dictionary.
        /// </summary>
        IArticleIds ArticleIds { get; }
        IAlbum Album  { get; }
        object Work { get; }
        ITrackContributor Composer { get; } 
        string Isrc { get; }
        string Title { get; }
        string Version { get; }
        long Duration { get; }
        bool ParentalWarning { get; }
        uint TrackNumber{ get; }
        long MaximumChannelCount { get; }
        string Id { get; }
        long MediaNumber { get; }
        double MaxSamplingRate { get; }
        List<IArticleOverview> Articles { get; }
        uint? FavouritedAt { get; set; }
        bool Purchasable { get; }
        /// <summary>
        /// PurchasedAt is nullable and get-only, as in IAlbum.
        /// </summary>
        uint? PurchasedAt { get; }
        bool Previewable { get; }
        bool Sampleable { get; }
        bool Downloadable { get; }
        bool Displayable { get; }
        long PurchasableAt { get; }
        bool HiRes { get; }
        bool HiresStreamable { get; }
        bool HiResPurchased { get; }
    }
}
