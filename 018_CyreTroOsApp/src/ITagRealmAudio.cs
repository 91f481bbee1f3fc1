/*
 * Names the tags that describe audio items, each exposed as an ITag in the ITagRealm family. The
 * members include technical properties such as Channels, Samplerate and Codec, descriptive ones
 * such as Artist, Genre and Year, and an Album-prefixed group about the album an item belongs to.
 * ITag values are what session calls such as List, Link and Match take.
 */
namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags of audio items: tracks, albums, podcasts and books.
    /// </summary>
    public interface ITagRealmAudio : ITagRealm
    {
        ITag Type { get; }
        ITag Description { get; }
        ITag Channels { get; }
        ITag Bitdepth { get; }
        ITag Samplerate { get; }
        ITag Bitrate { get; }
        ITag Duration { get; }
        ITag Codec { get; }
        ITag Artist { get; }
        ITag Bpm { get; }
        ITag Composer { get; }
        ITag Conductor { get; }
        ITag Disc { get; }
        ITag Genre { get; }
        ITag Grouping { get; }
        ITag Lyrics { get; }
        ITag Title { get; }
        ITag Track { get; }
        ITag Tracks { get; }
        ITag Year { get; }
        ITag Artwork { get; }
        ITag Uri { get; }
        ITag Weight { get; }
        ITag Availability { get; }
        ITag Isrc { get; }
        ITag PurchasedAt { get; }
        /// <summary>
        /// Album stands beside the Album-prefixed tags, each of which names a single album field.
        /// </summary>
        ITag Album { get; }
        ITag AlbumId { get; }
        ITag AlbumTitle { get; }
        ITag AlbumArtistName { get; }
        ITag AlbumArtworkFilename { get; }
        ITag AlbumArtworkCodec { get; }
        ITag AlbumDiscs { get; }
        ITag AlbumYear { get; }
        ITag AlbumGenre { get; }
        ITag Playlist { get; }
        ITag Podcast { get; }
        ITag Book { get; }
        ITag Favourited { get; }
        ITag FavouritedAt { get; }
        ITag Episode { get; }
        ITag Performer { get; }
        ITag Publisher { get; }
        ITag RecordLabelId { get; }
        ITag RecordLabelName { get; }
        ITag Published { get; }
        ITag Location { get; }
        ITag Details { get; }
        ITag Rating { get; }
        ITag Extensions { get; }
        ITag Mix { get; }
        ITag Language { get; }
    }
}
