/*
 * Serves a media-endpoint session over the playlists held by an IPlaylistsStorageProvider: List
 * yields all playlists as media data, and Browse yields one playlist's tracks. Both cancel the
 * previous request, link a new token to the session token, and give CreateSnapshot a builder
 * function and a change test. On the watchable thread, CreateSnapshot replaces the single
 * playlists watcher, and each notification the test accepts runs DoCreateSnapshot.
 * DoCreateSnapshot builds the list, wraps it in a WatchableSnapshot and returns it through
 * CreateSnapshotCallback, which stores it as Snapshot before calling the caller's callback. Errors
 * go through OnError, which schedules them onto the watchable thread under the dispose handler.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace telreRen
{
    class PlaylistsMediaEndpointSession : IMediaEndpointSession
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        /// <summary>
        /// Session-wide token; every per-request source is linked to it, so cancelling it also
        /// cancels any running Browse or List.
        /// </summary>
        private readonly CancellationToken iCancellationToken;
        private readonly IPlaylistsStorageProvider iPlaylistsStorageProvider;
        private readonly PlaylistsMediaDatumFactory iMediaDatumFactory;
        private Action<Exception> iErrorAction;
        /// <summary>
        /// Source for the current Browse or List; each new request cancels and replaces it, so
        /// results from the older request are discarded.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        private readonly DisposeHandler iDisposeHandler;
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// Only one watcher exists at a time: CreateSnapshot and Dispose dispose the old one first.
        /// </summary>
        private IDisposable iPlaylistsWatcher;

        public PlaylistsMediaEndpointSession(IWatchableThread aWatchableThread, ITagManager aTagManager, IPlaylistsStorageProvider aPlaylistsStorageProvider, PlaylistsMediaDatumFactory aMediaDatumFactory, CancellationToken aCancellationToken)
        {
            iWatchableThread = aWatchableThread;
            iTagManager = aTagManager;
            iPlaylistsStorageProvider = aPlaylistsStorageProvider;
            iMediaDatumFactory = aMediaDatumFactory;
            iCancellationToken = aCancellationToken;
            iDisposeHandler = new DisposeHandler();
        }

        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            // Must run on the watchable thread, because it replaces iCancellationTokenSource,
            // which other callbacks read there.
            iWatchableThread.Assert();

            // Cancelling the earlier request makes its pending continuations skip delivery, since
            // they check their own token before calling back.
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            var token = iCancellationTokenSource.Token;

            // The datum's key id is matched against IPlaylist.Id; an unknown id reports
            // MediaDatumNotFoundException and aCallback is never called.
            var itemId = iMediaDatumFactory.Support.GetKeyId(aDatum);

            var playlist = iPlaylistsStorageProvider.WatchablePlaylists.Value.FirstOrDefault(p => p.Id == itemId);

            if (playlist == null)
            {
                OnError(new MediaDatumNotFoundException(aDatum));
            }
            else
            {
                CreateSnapshot(
                    aSnapshotFn: () =>
                    {
                        // Looked up again on each rebuild so the snapshot reflects the current
                        // playlist; if the playlist has been deleted, the snapshot is empty.
                        playlist = iPlaylistsStorageProvider.WatchablePlaylists.Value.FirstOrDefault(p => p.Id == itemId);

                        var sorted = new List<IMediaDatum>();
                        if (playlist != null)
                        {
                            // Tracks are ordered by Position ascending; e.g. positions 2, 0, 1
                            // come out as 0, 1, 2.
                            foreach (var t in playlist.Tracks.OrderBy(t => t.Position))
                            {
                                sorted.Add(iMediaDatumFactory.Create(t));
                            }
                        }

                        // The list is built before the task starts, and the task only wraps it; if
                        // token is already cancelled the task does not run and nothing is
                        // delivered.
                        return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() => new ListSnapshot<IMediaDatum>(sorted), token);
                    },
                    aFactoryFn: aDatum2 => aDatum2,
                    aCancellationToken: token,
                    aChanged: (p1, p2) =>
                    {
                        // Rebuild only when this playlist's UpdateId changes or it appears or
                        // disappears. If it is absent from both lists, nothing changes.
                        var pp1 = p1.SingleOrDefault(p => p.Id == itemId);
                        // SingleOrDefault throws if more than one playlist in a list has this id.
                        var pp2 = p2.SingleOrDefault(p => p.Id == itemId);

                        if (pp2 == null)         // deleted
                        {
                            return pp1 != null;
                        }
                        else
                        {
                            return pp1 == null || pp1.UpdateId != pp2.UpdateId;
                        }
                    },
                    aCallback: CreateSnapshotCallback(aCallback)
                );
            }
        }

        private void OnError(Exception aException)
        {
            // Errors are delivered on the watchable thread, unwrapped with GetBaseException;
            // nothing is invoked when no Error action has been set.
            iWatchableThread.Schedule(Error);

            void Error()
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    iErrorAction?.Invoke(aException.GetBaseException());
                });
            }
        }

        public Action<Exception> Error
        {
            set { iErrorAction = value; }
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
            throw new NotImplementedException();
        }

        void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Func<IEnumerable<IPlaylist>, IEnumerable<IPlaylist>, bool> aChanged, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // The watcher swap is scheduled rather than run inline, and runs only through the
            // dispose handler's WhenNotDisposed.
            iWatchableThread.Schedule(Create);

            void Create()
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (iPlaylistsWatcher != null)
                    {
                        iPlaylistsWatcher.Dispose();
                        iPlaylistsWatcher = null;
                    }

                    // Per-watcher state: null marks the first notification, which always builds a
                    // snapshot without consulting aChanged.
                    IEnumerable<IPlaylist> previousPlaylists = null;

                    iPlaylistsWatcher = iPlaylistsStorageProvider.WatchablePlaylists.CreateWatcher(aPlaylists =>
                    {
                        if (previousPlaylists == null || aChanged(previousPlaylists, aPlaylists))
                        {
                            DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback);
                        }

                        // Updated even when no rebuild happens, so the next notification is
                        // compared with the last value seen, not the last one built from.
                        previousPlaylists = aPlaylists;
                    });
                });
            }
        }

        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // Called directly on the current thread; for Browse and List the media datum list is
            // therefore built synchronously here.
            var task = aSnapshotFn();

            // Success path: because aCancellationToken is passed, this continuation does not run
            // if the request is cancelled before it starts.
            task.ContinueWith(
                t =>
                {
                    iWatchableThread.Schedule(() =>
                    {
                        // Checked again on the watchable thread, because a newer Browse or List,
                        // or Dispose, may have cancelled the token after this work was queued.
                        if (aCancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // A null snapshot is dropped and aCallback is not called.
                        if (t.Result != null)
                        {
                            // The last argument is a callback which, when invoked, rebuilds
                            // through DoCreateSnapshot on the watchable thread unless the request
                            // has been cancelled.
                            aCallback(new WatchableSnapshot<T>(iWatchableThread, t.Result, aFactoryFn, OnError, () =>
                               iWatchableThread.Schedule(() =>
                               {
                                   if (!aCancellationToken.IsCancellationRequested)
                                   {
                                       DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback);
                                   }
                               })));
                        }
                    });
                },
                aCancellationToken,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default
            );

            // Failure path: runs when the task is faulted or cancelled but reports only faults,
            // and only while the request is live; InnerException is the first wrapped exception.
            task.ContinueWith(
                    t =>
                    {
                        if (t.IsFaulted)
                        {
                            var ex = t.Exception;
                            if (!aCancellationToken.IsCancellationRequested)
                            {
                                OnError(ex.InnerException);
                            }
                        }
                    },
                    TaskContinuationOptions.NotOnRanToCompletion
                );
        }

        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            var token = iCancellationTokenSource.Token;

            // Only the playlist tag is accepted; any other tag throws ArgumentException
            // synchronously, after the previous request has already been cancelled.
            if (aTag == iTagManager.Playlist.Playlist)
            {
                CreateSnapshot(
                    aSnapshotFn: () =>
                    {
                        // Leaves out playlists without a Version or with a major version above
                        // Playlist.kCurrentVersion; the rest are ordered newest LastModified
                        // first.
                        var playlists =
                            from p in iPlaylistsStorageProvider.WatchablePlaylists.Value
                            where p.Version != null
                            where p.Version.Major <= Playlist.kCurrentVersion.Major
                            orderby p.LastModified descending
                            select p;

                        var sorted = new List<IMediaDatum>();

                        foreach (var p in playlists)
                        {
                            sorted.Add(iMediaDatumFactory.Create(p));
                        }

                        return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() => new ListSnapshot<IMediaDatum>(sorted), token);
                    },
                    aFactoryFn: aDatum2 => aDatum2,
                    aCancellationToken: token,
                    aChanged: (p1, p2) =>
                    {
                        // Compares the raw provider lists, not the filtered and sorted result: a
                        // rebuild happens only on a change in count, or in Id or title at the same
                        // position; e.g. [A 'x', B 'y'] to [B 'y', A 'x'] rebuilds, while other
                        // fields are not compared.
                        if (p1.Count() != p2.Count())
                        {
                            return true;
                        }

                        int i = 0;

                        foreach (var p in p1)
                        {
                            var pp = p2.ElementAt(i++);

                            if (pp.Id != p.Id || GetTitle(pp) != GetTitle(p))
                            {
                                return true;
                            }
                        }

                        return false;
                    },
                    aCallback: CreateSnapshotCallback(aCallback)
                );
            }
            else
            {
                throw new ArgumentException(string.Format("Invalid List args: {0}", aTag.FullName));
            }
        }

        /// <summary>
        /// Falls back from the playlist Title tag to PlaylistTitle, then to the container Title,
        /// taking the first whose entry and value are both non-null; it returns null if none match,
        /// and two nulls compare equal in List's change test.
        /// </summary>
        private string GetTitle(IPlaylist aPlaylist)
        {
            if (aPlaylist.MediaDatum[iTagManager.Playlist.Title] != null && aPlaylist.MediaDatum[iTagManager.Playlist.Title].Value != null)
            {
                return aPlaylist.MediaDatum[iTagManager.Playlist.Title].Value;
            }
            else if (aPlaylist.MediaDatum[iTagManager.Playlist.PlaylistTitle] != null && aPlaylist.MediaDatum[iTagManager.Playlist.PlaylistTitle].Value != null)
            {
                return aPlaylist.MediaDatum[iTagManager.Playlist.PlaylistTitle].Value;
            }
            else if (aPlaylist.MediaDatum[iTagManager.Container.Title] != null && aPlaylist.MediaDatum[iTagManager.Container.Title].Value != null)
            {
                return aPlaylist.MediaDatum[iTagManager.Container.Title].Value;
            }
            else
            {
                return null;
            }
        }

        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            throw new NotImplementedException();
        }

        public void Search(string aValue, Action aCallback)
        {
            throw new NotImplementedException();
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                // Read under the dispose handler's lock; null until the first snapshot has been
                // delivered.
                using (iDisposeHandler.Lock())
                {
                    return iSnapshot;
                }
            }
        }

        /// <summary>
        /// Stores the snapshot before calling the caller's callback, so Snapshot already returns
        /// the new value inside it; must run on the watchable thread.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return
                aSnapshot =>
                    {
                        iWatchableThread.Assert();
                        iSnapshot = aSnapshot;
                        aCallback();
                    };
        }

        public void Dispose()
        {
            iWatchableThread.Assert();

            // The handler is disposed before the request is cancelled and the watcher released;
            // queued Create and Error work runs through this handler's WhenNotDisposed.
            iDisposeHandler.Dispose();
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            if (iPlaylistsWatcher != null)
            {
                iPlaylistsWatcher.Dispose();
                iPlaylistsWatcher = null;
            }
        }
    }

    /// <summary>
    /// Reported through OnError when Browse cannot find a playlist for the datum; Datum holds that
    /// datum.
    /// </summary>
    public class MediaDatumNotFoundException : Exception
    {
        public MediaDatumNotFoundException(IMediaDatum aDatum)
        {
            Datum = aDatum;
        }

        public IMediaDatum Datum { get; private set; }
    }
}
