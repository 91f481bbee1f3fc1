/*
 * Marks a media datum as a standalone playlist track; it adds no state or behaviour and passes
 * every argument straight to the base.
 */
using Kazoo.Core.ViewModels;

namespace Kazoo.Core.Playlists
{
    public class PlaylistDatumSingleTrack : PlaylistMediaDatumItem, IPlaylistSingleTrack
    {
        public PlaylistDatumSingleTrack(IPlaylistViewModel aPlaylistViewModel, IMediaDatumItem aMediaDatumItem, int aGroupIndex, uint aPosition)
            : base(aPlaylistViewModel, aMediaDatumItem, aGroupIndex, aPosition)
        {
        }
    }
}
