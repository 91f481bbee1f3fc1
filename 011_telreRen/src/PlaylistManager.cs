/*
 * Front end for playlist operations, built over three layers. An ordered file store keeps each
 * playlist as a .dpl2 file, a LocalPlaylistsStorageProvider on top of it exposes watchable
 * playlists and a command queue, and a PlaylistsMediaEndpoint builds new playlists and tracks.
 * Each edit method builds an updated Playlist copy and sends one command through SendCommand. The
 * result is reported on the watchable thread by looking up the playlist by Id in the watchable
 * list. The internal constructor takes a ready storage provider instead of building the file
 * store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Xen;
using CyreTro.Os.App;
using meldaTo;

namespace telreRen
{
    public class PlaylistManager : IPlaylistManager
    {
        public PlaylistManager(IWatchableThread aWatchableThread, ITagManager aTagManager, IFolderWatcherManager aFolderWatcherManager, IFileSystem aFileSystem, String aFolder, ILog aLog)
        {
            iWatchableThread = aWatchableThread;
            iTagManager = aTagManager;
            iLog = aLog;
            // The factory copies a playlist through the Playlist copy constructor; the file store
            // calls it when Load has to rewrite a duplicate.
            iOrderedStorageProvider = new OrderedFileStorageProvider<IPlaylist>(
                aFileSystem,
                aFolder,
                iLog,
                aFolderWatcherManager,
                new JsonSerializer<IPlaylist, Playlist>(aTagManager),
                kPlaylistsFileExtension,
                p => new Playlist(p) // Define a function to create a copy of a playlist.
            );
            iPlaylistsStorageProvider = new LocalPlaylistsStorageProvider(aWatchableThread, iOrderedStorageProvider);
            iMediaEndpoint = new PlaylistsMediaEndpoint(
                aWatchableThread,
                aTagManager,
                iPlaylistsStorageProvider
            );
        }

        internal PlaylistManager(IWatchableThread aWatchableThread, ITagManager aTagManager, IOrderedStorageProvider<IPlaylist> aOrderedStorageProvider, String aFolder, ILog aLog)
        {
            iWatchableThread = aWatchableThread;
            iTagManager = aTagManager;
            iLog = aLog;
            iOrderedStorageProvider = aOrderedStorageProvider;
            iPlaylistsStorageProvider = new LocalPlaylistsStorageProvider(aWatchableThread, iOrderedStorageProvider);
            iMediaEndpoint = new PlaylistsMediaEndpoint(
                aWatchableThread,
                aTagManager,
                iPlaylistsStorageProvider
            );
        }

        public IProxyMediaEndpoint MediaEndpoint
        {
            get
            {
                return iMediaEndpoint;
            }
        }

        public IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists
        {
            get
            {
                return iPlaylistsStorageProvider.WatchablePlaylists;
            }
        }

        public IWatchable<Boolean> Available
        {
            get
            {
                return iPlaylistsStorageProvider.Available;
            }
        }

        public IPlaylist GetPlaylist(IMediaDatum aMediaDatum)
        {
            return iMediaEndpoint.GetPlaylist(aMediaDatum);
        }

        public void CreatePlaylist(IEnumerable<IMediaMetadata> aTracks, string aTitle, Action<IPlaylist> aCallback, Action<Exception> aError)
        {
            // The new playlist is built at position 0. The callback reports the matching playlist
            // found in WatchablePlaylists, and Single needs exactly one with that Id to be there
            // when the callback runs.
            var playlist = iMediaEndpoint.CreatePlaylist(aTracks, aTitle, 0);
            SendCommand(
                new CommandCreate<IPlaylist>(playlist),
                () => aCallback.Invoke(iPlaylistsStorageProvider.WatchablePlaylists.Value.Single(p => p.Id == playlist.Id)),
                aError
            );
        }

        public void UpdatePlaylist(IPlaylist aPlaylist, Action<IPlaylist> aCallback, Action<Exception> aError)
        {
            SendCommand(
                new CommandUpdate<IPlaylist>(aPlaylist),
                () => aCallback.Invoke(iPlaylistsStorageProvider.WatchablePlaylists.Value.Single(p => p.Id == aPlaylist.Id)),
                aError
            );
        }

        public void DeletePlaylist(IPlaylist aPlaylist, Action aCallback, Action<Exception> aError)
        {
            SendCommand(
                new CommandDelete<IPlaylist>(aPlaylist),
                aCallback,
                aError
            );
        }

        public void AppendTracks(IPlaylist aPlaylist, IEnumerable<IMediaMetadata> aTracks, Action<IPlaylist> aCallback, Action<Exception> aError)
        {
            var tracks = new List<ITrack>(aPlaylist.Tracks);
            foreach (var t in aTracks)
            {
                // Each new track takes the current list count as its position, so appending two
                // tracks to a playlist of 3 gives positions 3 and 4.
                tracks.Add(iMediaEndpoint.CreateTrack(aPlaylist, t, (uint)tracks.Count));
            }

            // The media datum is rebuilt key by key, and every value is copied except the track
            // count tag, which becomes the new length; 3 existing tracks plus 2 appended give 5.
            var mediaDatum = new MediaDatum(aPlaylist.MediaDatum.Id, aPlaylist.MediaDatum.Type.ToArray());
            foreach (var v in aPlaylist.MediaDatum)
            {
                var value = v.Value;
                if (v.Key == iTagManager.Audio.Tracks)
                {
                    value = new MediaValue(tracks.Count.ToString());
                }
                mediaDatum.Add(v.Key, value);
            }

            var updatedPlaylist = new Playlist(aPlaylist) { Tracks = tracks, MediaDatum = mediaDatum };
            SendCommand(
                new CommandUpdate<IPlaylist>(updatedPlaylist),
                () => aCallback.Invoke(iPlaylistsStorageProvider.WatchablePlaylists.Value.Single(p => p.Id == aPlaylist.Id)),
                aError
            );
        }

        public void DeleteTracks(IPlaylist aPlaylist, IEnumerable<ITrack> aTracks, Action<IPlaylist> aCallback, Action<Exception> aError)
        {
            // Except is deferred and yields each distinct remaining track once; it is enumerated
            // here for the count and again for reindexing.
            var tracks = aPlaylist.Tracks.Except(aTracks);

            var mediaDatum = new MediaDatum(aPlaylist.MediaDatum.Id, aPlaylist.MediaDatum.Type.ToArray());
            foreach (var v in aPlaylist.MediaDatum)
            {
                var value = v.Value;
                if (v.Key == iTagManager.Audio.Tracks)
                {
                    value = new MediaValue(tracks.Count().ToString());
                }
                mediaDatum.Add(v.Key, value);
            }

            // Reindex tracks
            var reindexedTracks = tracks.Select((t, i) => new Track(t) { Position = (uint)i }).ToArray();

            var updatedPlaylist = new Playlist(aPlaylist) { Tracks = reindexedTracks, MediaDatum = mediaDatum };
            SendCommand(
                new CommandUpdate<IPlaylist>(updatedPlaylist),
                () => aCallback.Invoke(iPlaylistsStorageProvider.WatchablePlaylists.Value.Single(p => p.Id == aPlaylist.Id)),
                aError
            );
        }

        public void MoveTracks(IPlaylist aPlaylist, IEnumerable<ITrack> aTracks, ITrack aInsertAfter, Action<IPlaylist> aCallback, Action<Exception> aError)
        {
            var tracks = new List<ITrack>(aPlaylist.Tracks);

            // With no anchor track, -1 makes the moved tracks go to the start.
            var insertAfter = -1;
            if (aInsertAfter != null)
            {
                // IndexOf returns -1 if the anchor is not in the list, which also puts the moved
                // tracks first.
                insertAfter = tracks.IndexOf(aInsertAfter);
            }

            foreach (var t in aTracks)
            {
                // Each moved track is removed and put back just after the previous one; if it sat
                // at or before the anchor, the removal shifts the anchor left by one. Example:
                // moving A after C in A, B, C, D gives insertAfter 2, then 1 after removal;
                // inserting at index 2 yields B, C, A, D.
                var oldIdx = tracks.IndexOf(t);
                tracks.Remove(t);
                if (oldIdx <= insertAfter)
                {
                    insertAfter--;
                }
                tracks.Insert(insertAfter + 1, t);
                insertAfter += 1;
            }

            // Reindex tracks
            var reindexedTracks = tracks.Select((t, i) => new Track(t) { Position = (uint)i }).ToArray();

            // Only the track order changes, so the copied media datum is kept as it was.
            var updatedPlaylist = new Playlist(aPlaylist) { Tracks = reindexedTracks };
            SendCommand(
                new CommandUpdate<IPlaylist>(updatedPlaylist),
                () => aCallback.Invoke(iPlaylistsStorageProvider.WatchablePlaylists.Value.Single(p => p.Id == aPlaylist.Id)),
                aError
            );
        }

        private void SendCommand(ICommand aCommand, Action aCallback, Action<Exception> aError)
        {
            // The batch holds one command, so Single picks its one task. The continuation runs on
            // any outcome and then moves to the watchable thread.
            iPlaylistsStorageProvider.CommandQueue.Send(new List<ICommand>() { aCommand }).Single().ContinueWith(t =>
            {
                iWatchableThread.Schedule(() =>
                {
                    // After Dispose, results are dropped and neither callback runs.
                    if (!iDisposed)
                    {
                        if (!t.IsFaulted)
                        {
                            aCallback();
                        }
                        else
                        {
                            iLog.Write("Error handling command: " + aCommand, t.Exception.GetBaseException());
                            // This marks every inner exception as handled, and the base exception
                            // goes to aError.
                            t.Exception.Handle((e) => true);
                            aError(t.Exception.GetBaseException());
                        }
                    }
                });
            }
            );
        }

        public void Dispose()
        {
            // The flag is set through iWatchableThread, the same object that schedules the
            // callbacks in SendCommand. The layers are then disposed from the endpoint down to the
            // file store.
            iWatchableThread.Execute(() =>
            {
                Do.Assert(!iDisposed);
                iDisposed = true;
                iMediaEndpoint.Dispose();
                iPlaylistsStorageProvider.Dispose();
                iOrderedStorageProvider.Dispose();
            });
        }

        private static string kPlaylistsFileExtension = ".dpl2";

        private readonly IWatchableThread iWatchableThread;
        private readonly IOrderedStorageProvider<IPlaylist> iOrderedStorageProvider;
        private readonly IPlaylistsStorageProvider iPlaylistsStorageProvider;
        private readonly PlaylistsMediaEndpoint iMediaEndpoint;
        private readonly ITagManager iTagManager;
        private readonly ILog iLog;

        private bool iDisposed;
    }
}
