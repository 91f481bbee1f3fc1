/*
 * Async helpers over snapshots. Sort builds an OrderedWatchableSnapshot on a thread-pool thread.
 * ReadChunked splits a snapshot's Total into consecutive ranges no larger than the chunk size,
 * starts a callback-based read for every range at once, and joins the results in index order.
 * ReadChunk wraps one callback-based Read in a task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public static class SnapshotExtensions
    {
        public async static Task<IWatchableSnapshot<IMediaDatum>> Sort(this IWatchableSnapshot<IMediaDatum> aSnapshot, IComparer<IMediaDatum> aComparer, CancellationToken aCancellationToken)
        {
            // If the token is already canceled, Task.Run does not start the constructor and the
            // returned task is canceled.
            return await Task.Run(() => new OrderedWatchableSnapshot(aSnapshot, aComparer, aCancellationToken), aCancellationToken);
        }

        /// <summary>
        /// Retrieve all the snapshot data and return it as an IEnumerable collection.
        /// </summary>
        /// <returns>An IEnumerable which contains all of the items in the snapshot</returns>
        public static Task<IEnumerable<T>> ReadChunked<T>(this ISnapshot<T> aSnapshot, uint aMaxChunkSize, CancellationToken aCancellationToken)
        {
            var fetchingTasks = new List<Task<IEnumerable<T>>>();
            var remainingTotal = aSnapshot.Total;
            var currentIndex = 0U;

            while (remainingTotal != 0)
            {
                // For example, Total 250 with a chunk size of 100 gives reads of 100 at 0, 100 at
                // 100 and 50 at 200.
                var readCount = Math.Min(remainingTotal, aMaxChunkSize);
                fetchingTasks.Add(aSnapshot.ReadChunk<T>(currentIndex, readCount, aCancellationToken));

                remainingTotal -= readCount;
                currentIndex += readCount;
            }

            return Task
                .WhenAll(fetchingTasks)
                .ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                        return null;
                    }

                    // With one failing read, that read's own exception is rethrown. With several,
                    // GetBaseException returns the AggregateException itself.
                    if (t.IsFaulted)
                    {
                        throw t.Exception.GetBaseException();
                    }

                    // Results are concatenated in the order the tasks were created, which is index
                    // order, whichever read finished first.
                    return fetchingTasks.SelectMany(x => x.Result);
                }, aCancellationToken);
        }

        private static Task<IEnumerable<T>> ReadChunk<T>(this ISnapshot<T> aSnapshot, uint aIndex, uint aCount, CancellationToken aCancellationToken)
        {
            // When the range check fails, the task faults and nothing is read.
            var tcs = new TaskCompletionSource<IEnumerable<T>>(aCancellationToken);

            // ReadChunked never builds a range past the end, since its ranges add up exactly to
            // Total.
            if (aIndex + aCount > aSnapshot.Total)
            {
                tcs.SetException(new ArgumentException("Attempt to read index " + aIndex + " and count " + aCount + " from snapshot with total " + aSnapshot.Total));
                return tcs.Task;
            }

            aSnapshot.Read(
                aIndex,
                aCount,
                aCancellationToken,
                (IFragment<T> fragment) =>
                {
                    // The first callback completes the task with the fragment's data, the second
                    // faults it with the reported error, and the third faults it with
                    // SnapshotModifiedException.
                    tcs.SetResult(fragment.Data);
                },
                error =>
                {
                    tcs.SetException(error);
                },
                () =>
                {
                    tcs.SetException(new SnapshotModifiedException());
                });

            return tcs.Task;
        }
    }
}
