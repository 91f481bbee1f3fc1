using CyreTro.Os.App;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// An implementation of a <see cref="PlaylistMediaPresetItem"/> which represents a Track in an album
    /// </summary>
    public class PlaylistPresetTrack : PlaylistMediaPresetItem, IPlaylistTrack
    {
        /// <summary>
        /// The album metadata is supplied by the caller and is not derived from the track's own
        /// preset.
        /// </summary>
        private readonly IMediaMetadata iAlbum;

        /// <summary>
        /// Creates a new instance of a <see cref="PlaylistPresetTrack"/>
        /// </summary>
        /// <param name="aPlaylistViewModel">A reference to the parent <see cref="PlaylistViewModel"/></param>
        /// <param name="aMediaPreset">The media preset to base this item on</param>
        /// <param name="aGroupIndex">The index of the group in the playlist</param>
        /// <param name="aAlbum">The album that this track belongs to</param>
        public PlaylistPresetTrack(IPlaylistViewModel aPlaylistViewModel, IMediaPreset aMediaPreset, int aGroupIndex, IMediaMetadata aAlbum)
            : base(aPlaylistViewModel, aMediaPreset, aGroupIndex)
        {
            // Not checked for null; Album returns whatever was passed in.
            iAlbum = aAlbum;
        }
        /// <summary>
        /// Returns the album associated with the track
        /// </summary>
        public IMediaMetadata Album { get { return iAlbum; } }
    }
}
