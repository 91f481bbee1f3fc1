/*
 * Shares one playlist writer per room name among callers and counts how many callers hold it.
 * GetWriter creates the writer on first request and increments the count. Each holder's Dispose
 * calls back into the manager, which decrements the count and tears the writer down when it
 * reaches zero. Each writer forwards playlist operations to the room's current writer and keeps
 * InsertAvailable false while any operation is still running.
 */
using MvvmCross.Platform;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using meldaTo;
using Kazoo.Core.Playlists;

namespace Kazoo.Core
{
    public class PlaylistWriterManager : IPlaylistWriterManager
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ITagManager iTagManager;
        /// <summary>
        /// Writers and their holder counts, both keyed by room name and added or removed together
        /// under iLock.
        /// </summary>
        private readonly IDictionary<string, KazooPlaylistWriter> iPlaylistWriters;
        private readonly IDictionary<string, int> iReferenceCounts;
        private readonly ILog iLog;
        private bool iDisposed;
        private readonly object iLock = new object();

        public PlaylistWriterManager(IWatchableThread aWatchableThread, ITagManager aTagManager, ILog aLog)
        {
            this.iWatchableThread = aWatchableThread;
            this.iTagManager = aTagManager;
            this.iLog = aLog;
            this.iPlaylistWriters = new Dictionary<string, KazooPlaylistWriter>();
            this.iReferenceCounts = new Dictionary<string, int>();
        }

        public IKazooPlaylistWriter GetWriter(IStandardRoom aRoom)
        {
            lock (iLock)
            {
                // Once the manager is disposed, further requests fail this assertion; writers
                // already handed out are not affected.
                Do.Assert(!iDisposed);
                if (!iPlaylistWriters.ContainsKey(aRoom.Name))
                {
                    // The callback captures the room name so the writer can report its own Dispose
                    // back to this manager.
                    KazooPlaylistWriter writer = new KazooPlaylistWriter(iWatchableThread, iTagManager, aRoom, () => DisposeCalled(aRoom.Name), iLog);
                    iPlaylistWriters[aRoom.Name] = writer;
                    iReferenceCounts[aRoom.Name] = 0;
                }
                // Every call returns the same shared writer and adds one holder; for example, two
                // calls for one room leave the count at 2, and the writer is torn down only after
                // both holders dispose it.
                iReferenceCounts[aRoom.Name] += 1;
                return iPlaylistWriters[aRoom.Name];
            }
        }

        private void DisposeCalled(string aRoomName)
        {
            bool relinquish = false;
            KazooPlaylistWriter playlistWriter = iPlaylistWriters[aRoomName];
            lock (iLock)
            {
                iReferenceCounts[aRoomName] -= 1;
                if (iReferenceCounts[aRoomName] <= 0)
                {
                    relinquish = true;
                    iPlaylistWriters.Remove(aRoomName);
                    iReferenceCounts.Remove(aRoomName);
                }
            }
            // Teardown runs after the lock is released, so the writer's disposal does not run
            // while iLock is held.
            if (relinquish)
            {
                playlistWriter.InternalDispose();
            }
        }

        internal int Count
        {
            get { return iPlaylistWriters.Count; }
        }

        /// <summary>
        /// Only marks the manager as disposed for later GetWriter calls; writers already handed out
        /// keep working and are released through their own Dispose.
        /// </summary>
        public void Dispose()
        {
            Do.Assert(!iDisposed);
            iDisposed = true;
        }

        private class KazooPlaylistWriter : IKazooPlaylistWriter
        {
            private readonly IWatchableThread thread;
            private readonly Action iActionDispose;
            private readonly StandardRoomWatcherMusic iRoomWatcher;
            /// <summary>
            /// The room's current playlist writer, reassigned whenever the room's Enabled value
            /// changes; operations fail while it is null.
            /// </summary>
            private IStandardPlaylistWriter iPlaylistWriter;
            private bool iDisposed;
            private readonly Watchable<bool> insertAvailable;
            private readonly IDisposable enabledWatcher;
            /// <summary>
            /// Number of operations in progress, changed only on the watchable thread and under
            /// reflock.
            /// </summary>
            private int refcount;
            private object reflock = new object();

            public KazooPlaylistWriter(IWatchableThread thread, ITagManager aTagManager, IStandardRoom aRoom, Action aActionDispose, ILog aLog)
            {
                this.thread = thread;
                insertAvailable = new Watchable<bool>(thread, "insertAvailable", true);
                iActionDispose = aActionDispose;
                iRoomWatcher = new StandardRoomWatcherMusic(aRoom, aLog);
                enabledWatcher = iRoomWatcher.Enabled.CreateWatcher(enabled => { iPlaylistWriter = iRoomWatcher.PlaylistWriter; });
            }

            public IWatchable<bool> InsertAvailable => insertAvailable;

            /// <summary>
            /// Hands disposal to the manager; the writer is torn down through InternalDispose only
            /// when its last holder disposes.
            /// </summary>
            public void Dispose()
            {
                Do.Assert(!iDisposed);
                iActionDispose();
            }

            public void InternalDispose()
            {
                iDisposed = true;
                enabledWatcher.Dispose();
                iRoomWatcher.Dispose();
                insertAvailable.Dispose();
            }

            /// <summary>
            /// Wraps an operation so InsertAvailable tracks whether any operation is running: the
            /// count rises before the operation and falls when it finishes, and only the 0→1 and
            /// 1→0 transitions change the flag. For example, two overlapping Play calls move the
            /// count 0→1 (flag false), 1→2, 2→1, then 1→0 (flag true).
            /// </summary>
            private Task RefCount(Func<Task> task)
            {
                if (iPlaylistWriter == null)
                {
                    // With no enabled room, the returned task faults with
                    // InvalidOperationException instead of the call throwing.
                    return Task.Run(() => { throw new InvalidOperationException("Room not currently enabled"); });
                }

                thread.Schedule(() =>
                {
                    lock (reflock)
                    {
                        // The iDisposed check stops updates to the watchable once InternalDispose
                        // has disposed it.
                        if (refcount++ == 0 && !iDisposed)
                            insertAvailable.Update(false);
                    }
                });
                return task().ContinueWith(t =>
                {
                    thread.Schedule(() =>
                    {
                        lock (reflock)
                        {
                            if (--refcount == 0 && !iDisposed)
                                insertAvailable.Update(true);
                        }
                    });
                    // Rethrows the operation's exception so the returned task faults as the inner
                    // task did, after the count has been scheduled to drop.
                    t.GetAwaiter().GetResult();
                });
            }

            public Task Play(IMediaDatum datum)
            {
                return RefCount(() => iPlaylistWriter.Play(datum));
            }

            public Task Play(IEnumerable<IMediaDatum> datums)
            {
                return RefCount(() => iPlaylistWriter.Play(datums));
            }

            public Task PlayNext(IMediaDatum datum)
            {
                return RefCount(() => iPlaylistWriter.PlayNext(datum));
            }

            public Task PlayNext(IEnumerable<IMediaDatum> datums)
            {
                return RefCount(() => iPlaylistWriter.PlayNext(datums));
            }

            public Task PlayLater(IMediaDatum datum)
            {
                return RefCount(() => iPlaylistWriter.PlayLater(datum));
            }

            public Task PlayLater(IEnumerable<IMediaDatum> datums)
            {
                return RefCount(() => iPlaylistWriter.PlayLater(datums));
            }

            public Task PlayFromHere(IEnumerable<IMediaDatum> datumsToPlayFrom, IEnumerable<IMediaDatum> priorDatumsFromParentCollection)
            {
                return RefCount(() => iPlaylistWriter.PlayFromHere(datumsToPlayFrom, priorDatumsFromParentCollection));
            }

            public Task Delete(IMediaPreset preset)
            {
                return RefCount(() => iPlaylistWriter.Delete(preset));
            }

            public Task Delete(IEnumerable<IMediaPreset> presets)
            {
                return RefCount(() => iPlaylistWriter.Delete(presets));
            }

            public Task Reorder(IMediaPreset afterPreset, IMediaPreset preset)
            {
                return RefCount(() => iPlaylistWriter.Reorder(afterPreset, preset));
            }

            public Task Reorder(IMediaPreset afterPreset, IEnumerable<IMediaPreset> presets)
            {
                return RefCount(() => iPlaylistWriter.Reorder(afterPreset, presets));
            }

            public Task DeleteAll()
            {
                return RefCount(() => iPlaylistWriter.DeleteAll());
            }

            public uint TracksMax
            {
                get { return iPlaylistWriter.TracksMax; }
            }
        }
    }
}
