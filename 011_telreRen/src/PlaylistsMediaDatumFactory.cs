using System.Linq;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// Makes the datums browsed on the playlists endpoint: their ids are browse-tree paths holding
    /// the playlist or track Id, and their tags are those stored with the item.
    /// </summary>
    public class PlaylistsMediaDatumFactory
    {
        public PlaylistsMediaDatumFactory(string aRootId, ITagManager aTagManager)
        {
            Support = new BrowseTreeSupport(aRootId, aTagManager);
        }

        public IBrowseTreeSupport Support { get; }

        public IMediaDatum Create(IPlaylist aPlaylist)
        {
            return new MediaDatum(aPlaylist.MediaDatum, Support.CreatePlaylist(null, aPlaylist.Id).Id, aPlaylist.MediaDatum.Type?.ToArray());
        }

        public IMediaDatum Create(ITrack aTrack)
        {
            var playlist = Support.CreatePlaylist(null, aTrack.Playlist.Id);
            return new MediaDatum(aTrack.MediaDatum, Support.CreateTrack(playlist, aTrack.Id).Id, aTrack.MediaDatum.Type?.ToArray());
        }
    }
}
