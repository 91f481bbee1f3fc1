/*
 * Turns play and edit commands on media datums and presets into chains of single-item calls on an
 * IPlaylistWriter, starting each call only after the previous one's task ends so that items land
 * in order. Play, PlayNext, PlayLater and PlayFromHere place the first datum by their own position
 * rule. Each remaining datum is then inserted after the identifier returned for the one before,
 * and only the first insert may pass startPlaying. When the playlist writer faults with
 * PlaylistFullException, RepeatInsert asks it to make room and restarts the insert. Other failures
 * reach the public play commands, which log them instead of rethrowing; deletes and reorders also
 * recurse one preset at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    internal class StandardPlaylistWriter : IStandardPlaylistWriter, IDisposable
    {
        /// <summary>
        /// Supplies the tag keys used here: Audio.Uri to read each item's URL and Audio.Episode to
        /// decide whether an item is playable.
        /// </summary>
        private readonly ITagManager tagManager;
        /// <summary>
        /// Performs every actual playlist change; the methods here only sequence calls to it.
        /// </summary>
        private IPlaylistWriter playlistWriter;
        private meldaTo.ILog log;
 
        public StandardPlaylistWriter(ITagManager tagManager, IPlaylistWriter playlistWriter, meldaTo.ILog log)
        {
            this.tagManager = tagManager;
            this.playlistWriter = playlistWriter;
            this.log = log;
        }

        /// <summary>
        /// Standard dispose pattern; SuppressFinalize stops the runtime from running a finalizer
        /// for an object that is already disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing here, but stays virtual so a derived class can free its own resources,
        /// with disposing true when reached from Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }


        // PlaylistCommands

        public async Task Play(IMediaDatum datum)
        {
            await Play(new[] { datum });
        }

        public async Task Play(IEnumerable<IMediaDatum> datums)
        {
            try
            {
                // Appends at the end with startPlaying true; only this first insert carries the
                // flag, and the rest are chained with false.
                await InsertEnd(datums, true);
            }
            catch (Exception e)
            {
                // Failures are logged, not rethrown, so a caller awaiting Play never sees an
                // exception.
                log.With("StandardPlaylistWriter", "Play").LogPrepender.Write("Play unsuccessful", e, Enumerable.Empty<meldaTo.ILogProperty>());
            }
        }

        public async Task PlayNext(IMediaDatum datum)
        {
            await PlayNext(new[] { datum });
        }

        public async Task PlayNext(IEnumerable<IMediaDatum> datums)
        {
            try
            {
                // Inserts after the current item without starting playback; the remaining datums
                // follow the first in the given order.
                await InsertNext(datums, false);
            }
            catch (Exception e)
            {
                log.With("StandardPlaylistWriter", "PlayNext").LogPrepender.Write("PlayNext unsuccessful", e, Enumerable.Empty<meldaTo.ILogProperty>());
            }
        }

        public async Task PlayLater(IMediaDatum datum)
        {
            await PlayLater(new[] { datum });
        }

        public async Task PlayLater(IEnumerable<IMediaDatum> datums)
        {
            try
            {
                // Same end-of-list append as Play, but it never asks the playlist writer to start
                // playing.
                await InsertEnd(datums, false);
            }
            catch (Exception e)
            {
                log.With("StandardPlaylistWriter", "PlayLater").LogPrepender.Write("PlayLater unsuccessful", e, Enumerable.Empty<meldaTo.ILogProperty>());
            }
        }

        public async Task PlayFromHere(IEnumerable<IMediaDatum> datumsToPlayFrom, IEnumerable<IMediaDatum> priorDatumsFromParentCollection)
        {
            try
            {
                // Both inserts below target the front, so their order matters: for a parent
                // collection [P1, P2, D1, D2] with D1 chosen, the first insert builds D1, D2 with
                // startPlaying, and the second puts P1 at the front and P2 after it, giving P1,
                // P2, D1, D2.
                await DeleteAll();
                await InsertBeginning(datumsToPlayFrom, true);
                await InsertBeginning(priorDatumsFromParentCollection, false);
            }
            catch (Exception e)
            {
                // Unlike the other commands, this one logs through log directly, without the With
                // class and method context.
                log.LogPrepender.Write("PlayFromHere unsuccessful", e, Enumerable.Empty<meldaTo.ILogProperty>());
            }
        }


        // PlaylistOrdering

        public Task Delete(IMediaPreset preset)
        {
            // A single preset needs no reversing.
            return DoDelete(new List<IMediaPreset>{preset});
        }

        public Task Delete(IEnumerable<IMediaPreset> presets)
        {
            // The list is reversed and materialized once, so DoDelete removes presets from last to
            // first, e.g. [A, B, C] is deleted as C, B, A; an empty sequence makes First() in
            // DoDelete throw.
            return DoDelete(presets.Reverse().ToList());
        }

        /*
         * Asynchronously delete all presets in a manner that prevents the
         * group bar from jumping back and forth between active and inactive
         * states. (Changing the active playlist state can be slow, so doing
         * the deletion from end to start of list prevents the bar from
         * switching states the way it will if deletion goes from start to
         * end of list.)
         */
        private async Task DoDelete(IEnumerable<IMediaPreset> presets)
        {
            var mediaPreset = presets.First();
            // The next delete starts only after this one runs to completion; if it faults or is
            // cancelled, the continuation is cancelled, the remaining presets stay in place, and
            // the awaited task ends cancelled.
            await playlistWriter.Delete(mediaPreset.CreateIdentifier()).ContinueWith(
                async (Task idTask) =>
                {
                    if (presets.Count() > 1)
                    {
                        // Recursion ends once a single preset is left.
                        await DoDelete(presets.Skip(1));
                    }
                },
                TaskContinuationOptions.OnlyOnRanToCompletion
            ).Unwrap();
        }

        public async Task DeleteAll()
        {
            await playlistWriter.DeleteAll();
        }

        /*
         * Asynchronously reorder a selected preset. If afterPreset is null,
         * then preset is moved to front of list.
         */
        public async Task Reorder(IMediaPreset afterPreset, IMediaPreset mediaPreset)
        {
            await Reorder(afterPreset, new List<IMediaPreset>{mediaPreset});
        }

        /*
         * Reorder a selected series of presets. If afterPreset is null, then
         * presets are moved to front of list.
         */
        public async Task Reorder(
            IMediaPreset afterPreset,
            IEnumerable<IMediaPreset> mediaPresetList
        ) {
            // A null afterPreset becomes a null identifier, which DoReorder treats as the front;
            // ToList fixes the items that Skip(1) walks in the recursion.
            await DoReorder(
                afterPreset?.CreateIdentifier(),
                mediaPresetList.ToList()
            );
        }

        /*
         * Asynchronously reorder a selected series of presets. If afterId
         * is null, insert at front of list.
         */
        private async Task DoReorder(
            IMediaPresetIdentifier afterId,
            IEnumerable<IMediaPreset> presets
        ) {
            // Ends the recursion and makes an empty list a no-op.
            if (!presets.Any())
            {
                return;  
            }

            var mediaPreset = presets.First();
            // The URL is read before the delete because the re-insert needs it along with the
            // preset itself.
            string url = mediaPreset[tagManager.Audio.Uri]?.Value;
            
            Do.Assert(!string.IsNullOrWhiteSpace(url));
            
            // Each preset is deleted, then re-inserted without starting playback, and the next one
            // is placed after the identifier that insert returned, so Reorder(X, [A, B]) yields X,
            // A, B. Any fault or cancellation stops the chain through OnlyOnRanToCompletion.
            await playlistWriter.Delete(mediaPreset.CreateIdentifier()).ContinueWith<Task>(
                async (task1) => 
                {
                    await playlistWriter.Insert(afterId, url, mediaPreset, false).ContinueWith<Task>(
                        async (task2) =>
                        {
                            await DoReorder(task2.Result, presets.Skip(1));
                        },
                        TaskContinuationOptions.OnlyOnRanToCompletion
                    ).Unwrap();
                },
                TaskContinuationOptions.OnlyOnRanToCompletion
            ).Unwrap();
        }

        /// <summary>
        /// Passes through the playlist writer's track limit.
        /// </summary>
        public uint TracksMax => playlistWriter.TracksMax;


        // Private methods

        /*
         * Insert media datums (audio books or tracks) into playlist after the
         * supplied media preset identifier.
         *
         * In datum list, player will start at first datum.
         */
        private async Task Insert(IMediaPresetIdentifier afterId, IEnumerable<IMediaDatum> datums, bool startPlaying)
        {
            // Stops the recursion once every datum has been placed.
            if (!datums.Any())
            {
                return;
            }

            var datumList = datums.ToList();
            IMediaDatum datum = datumList.First();

            Do.Assert(IsPlayable(datum));
            var url = datum[tagManager.Audio.Uri]?.Value;
            Do.Assert(!string.IsNullOrWhiteSpace(url));

            // TaskContinuationOptions.None runs the continuation even when the insert faults, so
            // RepeatInsert can inspect the failure. A retry re-inserts the whole list at afterId,
            // while success places the rest after the new identifier with startPlaying false.
            await playlistWriter.Insert(afterId, url, datum, startPlaying).ContinueWith<Task>(
                async (task) =>
                {
                    await RepeatInsert(
                        task,
                        datumList,
                        async () => { await Insert(afterId, datumList, startPlaying); },
                        async () => { await Insert(task.Result, datumList.Skip(1), false); }
                    );
                },
                TaskContinuationOptions.None
            ).Unwrap();
        }

        /*
         * Insert media datum (audio book or track) in playlist immediately
         * after the currently playing datum.
         *
         * If there is no current preset or the current datum is not playable (audio),
         * still works but only inserts after the current preset(s).
         */
        private async Task InsertNext(IEnumerable<IMediaDatum> datums, bool startPlaying)
        {
            if (!datums.Any())
            {
                return;
            }

            var datumList = datums.ToList();
            IMediaDatum datum = datumList.First();

            Do.Assert(IsPlayable(datum));
            var url = datum[tagManager.Audio.Uri]?.Value;
            Do.Assert(!string.IsNullOrWhiteSpace(url));

            // Only the first datum goes through InsertNext; the rest chain through Insert after
            // its identifier, so [A, B, C] keeps that order after the current item.
            await playlistWriter.InsertNext(url, datum, startPlaying).ContinueWith<Task>(
                async (idTask) =>
                {
                    await RepeatInsert(
                        idTask,
                        datumList,
                        async () => { await InsertNext(datumList, startPlaying); },
                        async () => { await Insert(idTask.Result, datumList.Skip(1), false); }
                    );
                },
                TaskContinuationOptions.None
            ).Unwrap();
        }

        /*
         * Insert media datums (audio books or tracks) in playlist immediately
         * at the beginning.
         *
         * If there is no current preset, still works but only inserts at the
         * beginning.
         */
        private async Task InsertBeginning(IEnumerable<IMediaDatum> datums, bool startPlaying)
        {
            // A null identifier means the front of the playlist, the same meaning DoReorder gives
            // it.
            await Insert(null, datums, startPlaying);
        }

        /*
         * Asynchronously insert a series of media datums at the end of the playlist.
         *
         * The startPlaying setting only matters if the playlist stopped before the end (e.g.
         * if there's an error in the middle of an album).
         */
        private async Task InsertEnd(IEnumerable<IMediaDatum> datums, bool startPlaying)
        {
            if (!datums.Any())
            {
                return;
            }

            var datumList = datums.ToList();
            IMediaDatum datum = datumList.First();

            Do.Assert(datum != null);
            Do.Assert(IsPlayable(datum));
            var url = datum[tagManager.Audio.Uri]?.Value;
            Do.Assert(!string.IsNullOrWhiteSpace(url));

            // Same first-then-chain pattern as Insert, with the first datum appended by the
            // playlist writer's InsertEnd.
            await playlistWriter.InsertEnd(url, datum, startPlaying).ContinueWith<Task>(
                async (task) =>
                {
                    await RepeatInsert(
                        task,
                        datumList,
                        async () => { await InsertEnd(datums, startPlaying); },
                        async () => { await Insert(task.Result, datumList.Skip(1), false); }
                    );
                },
                TaskContinuationOptions.None
            ).Unwrap();
        }

        /*
         * Runs whatever the insert's outcome: once it has succeeded inserts the rest, and when
         * the playlist was full makes room and tries again.
         */
        private async Task RepeatInsert(Task<IMediaPresetIdentifier> task, List<IMediaDatum> datums,
            Func<Task> retry, Func<Task> complete)
        {
            // A non-faulted insert hands over to complete(), which inserts the remaining datums.
            if (!task.IsFaulted)
            {
                await complete();
                return;
            }

            var shouldRetry = false;

            // Handle marks PlaylistFullException as dealt with; any other inner exception makes
            // Handle throw a new AggregateException of those, which escapes to the calling
            // command's catch without a retry.
            task.Exception.Flatten().Handle(e =>
            {
                if (e is PlaylistFullException)
                {
                    shouldRetry = true;
                    return true;
                }

                return false;
            });

            if (shouldRetry)
            {
                // Room is requested for the whole list, e.g. 5 for five datums. Retry runs after
                // MakeRoomForInsert's task ends, whatever its outcome, and restarts from the first
                // datum.
                await playlistWriter.MakeRoomForInsert((uint) datums.Count()).ContinueWith(async t => { await retry(); }).Unwrap();
            }
        }

        private bool IsPlayable(IMediaDatum datum)
        {
            // Playable means no type tags at all, or exactly one that equals
            // tagManager.Audio.Episode; two tags fail, even if both are Episode.
            return (!datum.Type.Any() || (datum.Type.Count() == 1 && datum.Type.First() == tagManager.Audio.Episode));
        }
    }
}
