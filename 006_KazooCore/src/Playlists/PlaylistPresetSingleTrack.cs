using CyreTro.Os.App;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// An implementation of a <see cref="PlaylistMediaPresetItem"/> which represents a MediaPreset which is not part of an Album
    /// </summary>
    public class PlaylistPresetSingleTrack : PlaylistMediaPresetItem, IPlaylistSingleTrack
    {
        /// <summary>
        /// Creates an instance of <see cref="PlaylistPresetSingleTrack"/>
        /// </summary>
        /// <param name="aPlaylistViewModel">A reference to the parent <see cref="PlaylistViewModel"/></param>
        /// <param name="aMediaPreset">The media preset to base this item on</param>
        /// <param name="aGroupIndex">The index of the group in the playlist</param>
        public PlaylistPresetSingleTrack(IPlaylistViewModel aPlaylistViewModel, IMediaPreset aMediaPreset, int aGroupIndex)
            : base(aPlaylistViewModel, aMediaPreset, aGroupIndex)
        {
        }
    }
}
