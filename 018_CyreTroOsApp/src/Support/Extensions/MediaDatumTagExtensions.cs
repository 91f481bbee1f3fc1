/*
 * Adds typed metadata to a MediaDatum. Each helper picks a tag from a private TagManager, turns
 * its value into a string where needed and calls datum.Add. The third argument to Add is true only
 * for artist (by default) and composer; every other string-valued call passes false, and the
 * MediaValue and parent-copy calls use the two-argument Add. A few helpers add several tags at
 * once: pin tags, album names and record labels. The pin helper gets its type string from
 * PinExtensions.
 */
using System;
using CyreTro.Os.App.Pins;

namespace CyreTro.Os.App.Support.Extensions
{
    public static class MediaDatumTagExtensions
    {
        private static readonly ITagManager tagManager = new TagManager();

        /// <summary>
        /// shouldSplit is forwarded as Add's third argument and defaults to true, unlike the false
        /// that almost every other helper here passes.
        /// </summary>
        public static void AddArtistTag(this MediaDatum datum, string artist, bool shouldSplit = true) => datum.Add(tagManager.Audio.Artist, artist, shouldSplit);
        public static void AddDurationTag(this MediaDatum datum, string duration) => datum.Add(tagManager.Audio.Duration, duration, false);
        /// <summary>
        /// The bit depth is stored as its decimal digits, e.g. 24 becomes "24".
        /// </summary>
        public static void AddBitDepthtag(this MediaDatum datum, uint bitDepth) => datum.Add(tagManager.Audio.Bitdepth, bitDepth.ToString(), false);
        /// <summary>
        /// Interpolation formats the rate with the current culture and appends kHz. 44.1 becomes
        /// "44.1kHz", or "44,1kHz" under a culture that uses a decimal comma.
        /// </summary>
        public static void AddSampleRateTag(this MediaDatum datum, double samplerate) => datum.Add(tagManager.Audio.Samplerate, $"{samplerate}kHz", false);
        public static void AddResTag(this MediaDatum datum, string res) => datum.Add(tagManager.Audio.Weight, res, false);
        /// <summary>
        /// The uint is stored as plain digits. No date conversion happens here, so callers must
        /// agree on its unit.
        /// </summary>
        public static void AddPurchasedAtTag(this MediaDatum datum, uint purchasedAt) => datum.Add(tagManager.Audio.PurchasedAt, purchasedAt.ToString(), false);
        public static void AddTrackCountTag(this MediaDatum datum, uint trackCount) => datum.Add(tagManager.Audio.Tracks, trackCount.ToString(), false);
        public static void AddContainerIdTag(this MediaDatum datum, string id) => datum.Add(tagManager.Container.Id, id, false);
        public static void AddContainerTitleTag(this MediaDatum datum, string containerTitle) => datum.Add(tagManager.Container.Title, containerTitle, false);
        /// <summary>
        /// The MediaValue overload goes through the two-argument Add, so no split flag is involved.
        /// The string overload below passes false.
        /// </summary>
        public static void AddContainerArtworkTag(this MediaDatum datum, MediaValue containerArtwork) => datum.Add(tagManager.Container.Artwork, containerArtwork);
        public static void AddContainerArtworkTag(this MediaDatum datum, string containerArtwork) => datum.Add(tagManager.Container.Artwork, containerArtwork, false);
        /// <summary>
        /// The description is trimmed of surrounding whitespace before storing. A null description
        /// throws on Trim before Add is reached.
        /// </summary>
        public static void AddDescriptionTag(this MediaDatum datum, string description) => datum.Add(tagManager.Audio.Description, description.Trim(), false);
        /// <summary>
        /// The uint overload stores digits, while the DateTime overload stores DateTime.ToString in
        /// the current culture. The same moment can therefore reach the Created tag as two
        /// different texts.
        /// </summary>
        public static void AddPlaylistCreatedAtTag(this MediaDatum datum, uint createdAt) => datum.Add(tagManager.Playlist.Created, createdAt.ToString(), false);
        public static void AddPlaylistCreatedAtTag(this MediaDatum datum, DateTime createdAt) => datum.Add(tagManager.Playlist.Created, createdAt.ToString(), false);
        public static void AddPlaylistModifiedAtTag(this MediaDatum datum, uint modifiedAt) => datum.Add(tagManager.Playlist.LastModified, modifiedAt.ToString(), false);
        public static void AddPlaylistModifiedAtTag(this MediaDatum datum, DateTime modifiedAt) => datum.Add(tagManager.Playlist.LastModified, modifiedAt.ToString(), false);
        public static void AddAlbumId(this MediaDatum datum, string albumId) => datum.Add(tagManager.Audio.AlbumId, albumId, false);
        /// <summary>
        /// DateTimeOffset.ToString uses the current culture and includes the offset, so the stored
        /// text varies with locale.
        /// </summary>
        public static void AddPublishedDateTagDateTag(this MediaDatum datum, DateTimeOffset releasedAt) => datum.Add(tagManager.Audio.Published, releasedAt.ToString(), false);
        /// <summary>
        /// Mode, type and uri are always added; title is added only when non-empty. pinType is
        /// lowered via ToTypeString (EPinType.Artist gives "artist"), while pinMode arrives already
        /// as text and is stored unchanged.
        /// </summary>
        public static void AddPinTags(this MediaDatum datum, Pins.EPinType pinType, string pinMode, string pinUri, string title = "")
        {
            datum.Add(tagManager.Pins.Mode, pinMode, false);
            datum.Add(tagManager.Pins.Type, pinType.ToTypeString(), false);
            datum.Add(tagManager.Pins.Uri, pinUri, false);

            // Both null and "" skip the title tag, so the default "" means the datum gets no pin
            // title.
            if (string.IsNullOrEmpty(title) == false)
            {
                datum.Add(tagManager.Pins.Title, title, false);
            }
        }
        public static void AddTitleTag(this MediaDatum datum, string title) => datum.Add(tagManager.Audio.Title, title, false);
        public static void AddUriTag(this MediaDatum datum, string uri) => datum.Add(tagManager.Audio.Uri, uri, false);
        public static void AddTrackNumberTag(this MediaDatum datum, string trackNumber) => datum.Add(tagManager.Audio.Track, trackNumber, false);
        public static void AddTrackArtworkTag(this MediaDatum datum, MediaValue artwork) => datum.Add(tagManager.Audio.Artwork, artwork);
        public static void AddCodecTag(this MediaDatum datum, string codec) => datum.Add(tagManager.Audio.Codec, string.Empty, false);
        public static void AddComposerTag(this MediaDatum datum, string composer) => datum.Add(tagManager.Audio.Composer, composer, true);
        public static void AddIsrcTag(this MediaDatum datum, string isrc) => datum.Add(tagManager.Audio.Isrc, isrc, false);
        public static void AddAlbumArtistFromParentDatum(this MediaDatum datum, IMediaDatum parentDatum)
        {
            // The null-conditional turns a null parent into a null result, so a missing parent or
            // a parent without the tag adds nothing.
            var albumArtist = parentDatum?[tagManager.Audio.AlbumArtistName];

            if (albumArtist != null)
            {
                datum.Add(tagManager.Audio.AlbumArtistName, albumArtist);
            }
        }
        /// <summary>
        /// Stores the same name under both Album and AlbumTitle. PinTagExtensions maps either tag
        /// to EPinType.Album.
        /// </summary>
        public static void AddTrackAlbumNameTags(this MediaDatum datum, string albumName)
        {
            datum.Add(tagManager.Audio.Album, albumName, false);
            datum.AddAlbumTitleTag(albumName);
        }
        public static void AddAlbumTitleTag(this MediaDatum datum, string albumTitle) => datum.Add(tagManager.Audio.AlbumTitle, albumTitle, false);
        public static void AddAlbumGenreTag(this MediaDatum datum, string albumGenre) => datum.Add(tagManager.Audio.AlbumGenre, albumGenre, false);
        /// <summary>
        /// AlbumYear receives the whole culture-formatted date and time text, not a year alone.
        /// </summary>
        public static void AddAlbumYearTag(this MediaDatum datum, DateTimeOffset releasedAt) => datum.Add(tagManager.Audio.AlbumYear, releasedAt.ToString(), false);
        public static void AddAlbumArtistNameTag(this MediaDatum datum, string artistName) => datum.Add(tagManager.Audio.AlbumArtistName, artistName, false);
        /// <summary>
        /// The name tag is always added; the id tag is added only when an id is supplied.
        /// </summary>
        public static void AddRecordLabelTags(this MediaDatum datum, string recordLabelName, uint? id = null)
        {
            datum.Add(tagManager.Audio.RecordLabelName, recordLabelName, false);
            // ToString on a uint? that has a value gives its digits, e.g. 42 gives "42".
            if (id.HasValue)
            {
                datum.Add(tagManager.Audio.RecordLabelId, id.ToString(), false);
            }
        }
        public static void AddFavouritedAtTag(this MediaDatum datum, uint favouritedAt) => datum.Add(tagManager.Audio.FavouritedAt, favouritedAt.ToString(), false);
        public static void AddFavouritedAtTag(this MediaDatum datum, DateTime favouritedAt) => datum.Add(tagManager.Audio.FavouritedAt, favouritedAt.ToString(), false);
        public static void AddPlaylistTitleTag(this MediaDatum datum, string playlistTitle) => datum.Add(tagManager.Playlist.Title, playlistTitle, false);
        public static void AddPlaylistDurationTag(this MediaDatum datum, uint playlistDuration) => datum.Add(tagManager.Playlist.Duration, playlistDuration.ToString(), false);
        /// <summary>
        /// The playlist type is stored as the enum member's name exactly as ToString returns it,
        /// with its casing unchanged.
        /// </summary>
        public static void AddPlaylistTypeTag(this MediaDatum datum, Types.PlaylistType playlistType) => datum.Add(tagManager.Playlist.PlaylistType, playlistType.ToString(), false);
    }
}
