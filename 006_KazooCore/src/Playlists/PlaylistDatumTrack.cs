/*
 * Marks a media datum as a track within a playlist group, adding nothing beyond the IPlaylistTrack
 * marker and the base constructor.
 */
using Kazoo.Core.ViewModels;
namespace Kazoo.Core.Playlists
{
    public class PlaylistDatumTrack : PlaylistMediaDatumItem, IPlaylistTrack
    {
        public PlaylistDatumTrack(IPlaylistViewModel aPlaylistViewModel, IMediaDatumItem aMediaDatumItem, int aGroupIndex, uint aPosition) : base(aPlaylistViewModel, aMediaDatumItem, aGroupIndex, aPosition)
        {
        }
    }
}
