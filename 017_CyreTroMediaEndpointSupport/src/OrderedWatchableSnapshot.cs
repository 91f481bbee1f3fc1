/*
 * Wraps a watchable snapshot with a sorted copy of its items. The constructor blocks while it
 * reads the whole source once, sorts the items with the given comparer, and stores them. Later
 * reads slice that stored list, so sorting happens only once and changes to the source afterwards
 * are not seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class OrderedWatchableSnapshot : IWatchableSnapshot<IMediaDatum>
    {
        List<IMediaDatum> contents;

        public OrderedWatchableSnapshot(IWatchableSnapshot<IMediaDatum> snapshot, IComparer<IMediaDatum> comparer, CancellationToken cancellationToken)
        {
            using (AutoResetEvent waitHandle = new AutoResetEvent(false))
            {
                // An empty source is not read; the list is empty and the wait returns at once.
                bool upZeroed = snapshot.Total == 0;
                if (upZeroed)
                {
                    contents = new List<IMediaDatum>(0);
                    waitHandle.Set();
                }
                else
                {
                    // Requests every item in one read, from index 0 to Total, and sorts them when
                    // the fragment arrives.
                    snapshot.Read(0, snapshot.Total, cancellationToken, (IWatchableFragment<IMediaDatum> aFragment) =>
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            contents = aFragment.Data.OrderBy(t => t, comparer).ToList();
                            waitHandle.Set();
                        }
                    });
                }

                // The token registration exists only when a read was started, so cancellation can
                // also end the wait.
                using (upZeroed ? (IDisposable)null : cancellationToken.Register(() => waitHandle.Set()))
                {
                    waitHandle.WaitOne();
                }
            }
        }

        public uint Total => (uint)contents.Count;

        public IEnumerable<uint> Alpha => null;

        public void Read( uint index, uint count, CancellationToken cancellationToken, Action<IWatchableFragment<IMediaDatum>> callback)
        {
            // Reads are served from the sorted list with an identity mapping.
            callback(new WatchableFragment<IMediaDatum>(index, contents.Skip((int)index).Take((int)count), x => x));
        }
    }
}
