/*
 * Gathers playable media items from one or more starting items by walking containers depth-first
 * over a media endpoint session, and returns them as a Task. The public Collect ties the caller's
 * token to the collector-wide source, then schedules the walk on the watchable thread. The private
 * Collect opens a session and hands off to Expand. Expand browses each container the policy can
 * expand, reads its snapshot through ReadSnapshotChunked, recurses into the children and then
 * continues with the remaining siblings, carrying the results forward until the list ends or
 * MaxTracks is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App {
    public class TrackCollector : ITrackCollector {
        /// <summary>
        /// Children requested per snapshot Read; a container with 120 children is read as 50, 50
        /// and 20.
        /// </summary>
        const uint kChunkSize = 50;

        bool disposed;
        readonly IWatchableThread thread;
        readonly ITrackCollectorPolicy policy;
        /// <summary>
        /// Collector-wide cancellation, triggered by Cancel and Dispose; the token of every
        /// collection is either this token or linked to it.
        /// </summary>
        readonly CancellationTokenSource tokenSource;

        public TrackCollector(IWatchableThread thread, ITrackCollectorPolicy policy) {
            this.thread = thread;
            this.policy = policy;

            tokenSource = new CancellationTokenSource();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work: cancelling first lets collections in flight see
        /// cancellation, and the flag makes later Collect calls throw InvalidOperationException.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                tokenSource.Cancel();
                tokenSource.Dispose();

                disposed = true;
            }
        }

        /// <summary>
        /// The source is not replaced, so collections started after this get a token that is
        /// already cancelled.
        /// </summary>
        public void Cancel() {
            tokenSource.Cancel();
        }

        /// <summary>
        /// Wraps the single item in a one-element array and takes the same path as the list
        /// overload.
        /// </summary>
        public Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IMediaDatum datum, CancellationToken token, string[] locale) {
            return Collect(mediaEndpoint, new[] { datum }, token, locale);
        }

        public Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IEnumerable<IMediaDatum> datums, CancellationToken token, string[] locale) {
            Do.Assert(mediaEndpoint != null);

            if (disposed) {
                throw new InvalidOperationException("Collector has been disposed");
            }

            var collectionToken = CancellationToken.None;
            CancellationTokenSource linkedTokenSource = null;

            // With no caller token, the collector's own token is used directly; otherwise a linked
            // source is created so that either token cancels the walk.
            if (token == CancellationToken.None) {
                collectionToken = tokenSource.Token;
            } else {
                linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, tokenSource.Token);
                collectionToken = linkedTokenSource.Token;
            }

            // This method never completes the task; the session and walk callbacks on the
            // watchable thread set its result, exception or cancellation.
            var tcs = new TaskCompletionSource<IEnumerable<IMediaDatum>>();
            thread.Schedule(() => Collect(tcs, mediaEndpoint, datums, collectionToken, locale));

            // If we have created a linked token source, dispose of it once our Task has completed.
            if (linkedTokenSource != null) {
                // The continuation runs however the task ends, whether with a result, a fault or
                // cancellation.
                tcs.Task.ContinueWith(_ => linkedTokenSource.Dispose());
            }

            return tcs.Task;
        }

        /// <summary>
        /// Must run on the watchable thread; the session callback decides between cancellation,
        /// failure and starting the walk.
        /// </summary>
        void Collect(TaskCompletionSource<IEnumerable<IMediaDatum>> tcs, IProxyMediaEndpoint mediaEndpoint, IEnumerable<IMediaDatum> datums, CancellationToken token, string[] locale) {
            thread.Assert();

            mediaEndpoint.CreateSession("TrackCollector.Start", (session) => {
                // Only the collector-wide source is checked here, not the caller's token; a
                // session that did arrive is disposed before the task is cancelled.
                if (tokenSource.IsCancellationRequested) {
                    session?.Dispose();
                    tcs.SetCanceled();
                    return;
                }
                if (session == null) {
                    tcs.SetException(new Exception("Failed to create session"));
                    return;
                }

                // A session error disposes the session and faults the task with a generic
                // exception.
                session.Error = (e) => {
                    session.Dispose();
                    tcs.SetException(new Exception("SessionError"));
                };

                // Starts the walk with an empty result list. Reaching MaxTracks still sets the
                // result, because only Cancel or Dispose leads to SetCanceled here.
                Expand(tcs, session, policy, datums, (cancelled, results) => {
                    session.Dispose();

                    if (!tokenSource.IsCancellationRequested) {
                        tcs.SetResult(results);
                    }
                    else {
                        tcs.SetCanceled();
                    }
                }, token, new List<IMediaDatum>());
            }, locale);
        }

        /// <summary>
        /// The first item decides the branch: a container is browsed and recursed into, while a run
        /// of leaf items is consumed in a loop. completed receives true when MaxTracks stopped the
        /// walk early. Token cancellation cancels tcs directly and never calls completed.
        /// </summary>
        void Expand(TaskCompletionSource<IEnumerable<IMediaDatum>> tcs, IMediaEndpointSession session, ITrackCollectorPolicy policy, IEnumerable<IMediaDatum> datumList, Action<bool, IEnumerable<IMediaDatum>> completed, CancellationToken token, IEnumerable<IMediaDatum> results) {
            if (token.IsCancellationRequested) {
                tcs.SetCanceled();
                return;
            }

            // No datums. Must be done.
            var first = datumList.FirstOrDefault();
            // An empty list completes with false, so the caller goes on to its next sibling with
            // the results unchanged.
            if (first == null) {
                completed(false, results);
                return;
            }

            if (policy.CanExpand(first)) {
                var cts = new ResetableCancellationTokenSource();
                // Starts linked to the walk's token only; each Browse callback replaces it with a
                // source that also includes cts.
                var linked = CancellationTokenSource.CreateLinkedTokenSource(new[] { token });
                var setCancellationToken = false;
                // Once the children are read, the walk has moved on and both sources are disposed,
                // so a later callback (the container updating) is ignored.
                var childrenRead = false;

                session.Browse(first, () => {
                    if (childrenRead) {
                        return;
                    }

                    // When cancellation comes from the walk's own token, the task is cancelled
                    // once; setCancellationToken is shared with the read callback below, so only
                    // one of the two calls SetCanceled.
                    if (linked.Token.IsCancellationRequested) {
                        if (token.IsCancellationRequested) {
                            if (!setCancellationToken) {
                                setCancellationToken = true;
                                tcs.SetCanceled();
                            }
                        }
                        return;
                    }

                    // Rebuilds the linked source from the walk token and the reset cts, and
                    // captures its token for the read started by this callback.
                    cts.Reset();
                    linked?.Dispose();
                    linked = CancellationTokenSource.CreateLinkedTokenSource(token, cts.Token);

                    var snapshot = session.Snapshot;
                    var linkedToken = linked.Token;

                    // After browsing/expanding, read the children of the snapshot.
                    ReadSnapshotChunked(snapshot, kChunkSize, token, fragment => {
                        if (linkedToken.IsCancellationRequested) {
                            if (token.IsCancellationRequested) {
                                if (!setCancellationToken) {
                                    setCancellationToken = true;
                                    tcs.SetCanceled();
                                }    
                            }

                            return;
                        }

                        // Set before the disposals, so any Browse callback that arrives later
                        // returns at once.
                        childrenRead = true;
                        cts.Dispose();
                        linked?.Dispose();

                        // Recurses into the children with the results so far. Example: for [A,
                        // t1], where A is a container with children [t2, t3], the children yield
                        // [t2, t3], then Expand([t1]) adds t1. An early stop skips the remaining
                        // siblings.
                        Expand(tcs, session, policy, fragment.Data, (cancelled, collected) => {
                            if (!cancelled) {
                                Expand(tcs, session, policy, datumList.Skip(1).ToArray(), completed, token, collected);
                            }
                            else {
                                completed(true, collected);
                            }
                        }, token, results);    
                    });
                });
            }
            else {
                // Consumes consecutive non-expandable items, keeping those the policy can play,
                // until a container appears, the list ends or the limit is hit.
                var enumeratedDatum = datumList;
                var collected = new List<IMediaDatum>(results);

                while (!policy.CanExpand(first)) {
                    if (token.IsCancellationRequested) {
                        tcs.SetCanceled();
                        return;
                    }

                    if (policy.CanPlay(first)) {
                        collected.Add(first);
                    }

                    // With MaxTracks 3, the check after the third playable item is added sees 3 <=
                    // 3 and ends the walk with true.
                    if (policy.MaxTracks <= collected.Count()) {
                        // Max limit reached.
                        completed(true, collected);
                        return;
                    }

                    // Skip(1).ToArray builds a new array of the rest of the list at each step.
                    enumeratedDatum = enumeratedDatum.Skip(1).ToArray();
                    first = enumeratedDatum.FirstOrDefault();

                    // We've enumerated all the tracks in this list.
                    if (first == null) {
                        completed(false, collected);
                        return;
                    }
                }

                // The loop only exits here when first is a container, and enumeratedDatum then
                // starts at it, so the recursion takes the container branch.
                Expand(tcs, session, policy, enumeratedDatum, completed, token, collected);
            }
        }

        /// <summary>
        /// Issues every chunk read up front, each completing its own TaskCompletionSource. Once all
        /// have completed, the chunks are concatenated in request order into one fragment at index
        /// 0. With Total 0, no reads are made, WhenAll completes at once and the callback gets an
        /// empty fragment.
        /// </summary>
        void ReadSnapshotChunked(IWatchableSnapshot<IMediaDatum> snapshot, uint maxChunkSize, CancellationToken token, Action<IWatchableFragment<IMediaDatum>> callback) {
            // Loads the contents of the snapshot into memory in chunks of maxChunkSize.

            uint index = 0;
            uint total = snapshot.Total;

            var tasks = new List<Task<IWatchableFragment<IMediaDatum>>>();

            while (total != 0) {
                var tcs = new TaskCompletionSource<IWatchableFragment<IMediaDatum>>();

                var count = Math.Min(total, maxChunkSize);

                // A chunk's task completes only when none of its items is null; otherwise it stays
                // incomplete and the combined callback is not raised.
                snapshot.Read(index, count, token, (frag) => {
                    if (frag.Data.All(x => x != null))
                        tcs.SetResult(frag);
                });

                tasks.Add(tcs.Task);

                // Example: Total 120 gives reads (0, 50), (50, 50) and (100, 20).
                index += count;
                total -= count;
            }

            Task
                .WhenAll(tasks)
                .ContinueWith(_ => {
                    var contents = tasks
                        .SelectMany(x => x.Result.Data)
                        .ToArray();

                    thread.Schedule(() => callback(new WatchableFragment<IMediaDatum>(0, contents)));
                });
        }
    }
}
