/*
 * Represents an album row in a playlist, built on a media datum. It holds a mutable list of track
 * data that starts empty, and exposes the album name as its group header and the owning playlist
 * view model as Parent. The constructor sets Selected from the checked flag and raises its change
 * notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Kazoo.Core.ViewModels;

namespace Kazoo.Core.Playlists
{
    public class PlaylistDatumAlbum : PlaylistMediaDatumItem
        , IPlaylistAlbum
    {
        readonly string iGroupHeader;

        public PlaylistDatumAlbum(IPlaylistViewModel aPlaylistViewModel, IMediaDatumItem aMediaDatum, string aAlbumName, int aGroupIndex, bool aChecked, uint aPosition)
            : base(aPlaylistViewModel, aMediaDatum, aGroupIndex, aPosition)
        {
            Tracks = new List<IMediaDatumItem>();
            iGroupHeader = aAlbumName;
            GroupIndex = aGroupIndex;
            Selected = aChecked;
            RaisePropertyChanged(new PropertyChangedEventArgs("Selected"));
        }

        public List<IMediaDatumItem> Tracks { get; set; }
        public int TrackCount => Tracks.Count;
        public string GroupHeader => iGroupHeader;
        public IPlaylistViewModel Parent => iPlaylistViewModel;
    }
}
