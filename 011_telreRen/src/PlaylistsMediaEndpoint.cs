using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// The "playlists" media endpoint: lists the stored playlists and browses their tracks, and
    /// makes the playlists and tracks the manager stores.
    /// </summary>
    public class PlaylistsMediaEndpoint : IProxyMediaEndpoint
    {
        public PlaylistsMediaEndpoint(IWatchableThread aWatchableThread, ITagManager aTagManager, IPlaylistsStorageProvider aPlaylistsStorageProvider)
        {
            iWatchableThread = aWatchableThread;
            iTagManager = aTagManager;
            iPlaylistsStorageProvider = aPlaylistsStorageProvider;
            iMediaDatumFactory = new PlaylistsMediaDatumFactory(kId, aTagManager);
            iCancellationTokenSource = new CancellationTokenSource();
        }

        public string Id => kId;

        public string Name => "My Playlists";

        public IEnumerable<string> Attributes => new[] { "List" };

        public string ManufacturerName => string.Empty;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
        {
            iWatchableThread.Schedule(() => aCallback(new PlaylistsMediaEndpointSession(iWatchableThread, iTagManager, iPlaylistsStorageProvider, iMediaDatumFactory, iCancellationTokenSource.Token)));
        }

        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            aCallback(new string[0]);
        }

        /// <summary>
        /// The stored playlist a datum of this endpoint stands for, or null when there is none.
        /// </summary>
        public IPlaylist GetPlaylist(IMediaDatum aMediaDatum)
        {
            var id = iMediaDatumFactory.Support.GetKeyId(aMediaDatum);
            return iPlaylistsStorageProvider.WatchablePlaylists.Value.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// A new playlist at aPosition holding aTracks in order; the title is set in each tag a
        /// playlist name is read from.
        /// </summary>
        public IPlaylist CreatePlaylist(IEnumerable<IMediaMetadata> aTracks, string aTitle, uint aPosition)
        {
            var playlist = new Playlist { Position = aPosition };
            playlist.Tracks = aTracks.Select((t, i) => CreateTrack(playlist, t, (uint)i)).ToList();
            var datum = new MediaDatum(iMediaDatumFactory.Support.CreatePlaylist(null, playlist.Id).Id, iTagManager.Playlist.Playlist);
            datum.Add(iTagManager.Container.Title, aTitle, false);
            datum.Add(iTagManager.Playlist.Title, aTitle, false);
            datum.Add(iTagManager.Playlist.PlaylistTitle, aTitle, false);
            datum.Add(iTagManager.Audio.Tracks, playlist.Tracks.Count().ToString(), false);
            playlist.MediaDatum = datum;
            return playlist;
        }

        /// <summary>
        /// A new track of aPlaylist at aPosition, keeping the metadata it was made from.
        /// </summary>
        public ITrack CreateTrack(IPlaylist aPlaylist, IMediaMetadata aMetadata, uint aPosition)
        {
            return new Track(aPlaylist) { Position = aPosition, MediaDatum = aMetadata as IMediaDatum ?? new MediaDatum(aMetadata, null) };
        }

        public void Dispose()
        {
            iCancellationTokenSource.Cancel();
        }

        private const string kId = "playlists";

        private readonly IWatchableThread iWatchableThread;
        private readonly ITagManager iTagManager;
        private readonly IPlaylistsStorageProvider iPlaylistsStorageProvider;
        private readonly PlaylistsMediaDatumFactory iMediaDatumFactory;
        private readonly CancellationTokenSource iCancellationTokenSource;
    }
}
