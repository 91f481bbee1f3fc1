/*
 * Wraps each client snapshot it is given in a private adapter and publishes that adapter through
 * one watchable, so watchers of Snapshot get a new value on every Update. The adapter passes Total
 * and Alpha straight through. Its Read reorders the arguments for the client, whose Read takes the
 * cancellation token first, and hands back each result as a fragment tagged with the requested
 * start index. Dispose releases the watchable.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Shows a service's current client snapshot as a watchable snapshot; each Update gives
    /// watchers a new one.
    /// </summary>
    public class MediaSupervisor<T> : IDisposable
    {
        private readonly Watchable<IWatchableSnapshot<T>> iSnapshot;

        public MediaSupervisor(IWatchableThread aThread, IMediaClientSnapshot<T> aSnapshot)
        {
            iSnapshot = new Watchable<IWatchableSnapshot<T>>(aThread, "Snapshot", new SupervisedSnapshot(aSnapshot));
        }

        public IWatchable<IWatchableSnapshot<T>> Snapshot
        {
            get { return iSnapshot; }
        }

        /// <summary>
        /// Called on the watchable thread.
        /// </summary>
        public void Update(IMediaClientSnapshot<T> aSnapshot)
        {
            // Each call wraps the given snapshot in a new adapter object before it is published.
            iSnapshot.Update(new SupervisedSnapshot(aSnapshot));
        }

        public void Dispose()
        {
            iSnapshot.Dispose();
        }

        private class SupervisedSnapshot : IWatchableSnapshot<T>
        {
            private readonly IMediaClientSnapshot<T> iClient;

            public SupervisedSnapshot(IMediaClientSnapshot<T> aClient)
            {
                iClient = aClient;
            }

            public uint Total
            {
                get { return iClient.Total; }
            }

            public IEnumerable<uint> Alpha
            {
                get { return iClient.Alpha; }
            }

            public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback)
            {
                // The fragment is tagged with aIndex, the start of the requested range, so
                // Read(40, 10, ...) yields a fragment that starts at 40 whatever the client
                // returns.
                iClient.Read(aCancellationToken, aIndex, aCount, aData => aCallback(new WatchableFragment<T>(aIndex, aData)));
            }
        }
    }
}
