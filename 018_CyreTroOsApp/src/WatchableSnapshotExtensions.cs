/*
 * Lets callers read a snapshot range without passing a token: it forwards to the snapshot's own
 * Read with CancellationToken.None and passes the index, count and callback through unchanged.
 */
using System;
using System.Threading;

namespace CyreTro.Os.App
{
    public static class WatchableSnapshotExtensions
    {
        /// <summary>
        /// Reads a range with no cancellation.
        /// </summary>
        public static void Read<T>(this IWatchableSnapshot<T> aSnapshot, uint aIndex, uint aCount, Action<IWatchableFragment<T>> aCallback)
        {
            aSnapshot.Read(aIndex, aCount, CancellationToken.None, aCallback);
        }
    }
}
