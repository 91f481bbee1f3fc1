/*
 * Adapts an ISnapshot of raw items into a watchable snapshot of IMediaDatum. Read checks the
 * requested range and forwards it to the underlying snapshot. When a fragment arrives, work is
 * scheduled on the supplied IWatchableThread, where each item is converted with the supplied
 * function into a WatchableFragment that keeps the requested index. Cancellation is checked before
 * and after conversion, so a read cancelled in time is not delivered. Range errors, underlying
 * errors and snapshot changes go straight to the callbacks given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Converts every item eagerly in the constructor, so Data is a fixed list built once.
    /// </summary>
    internal class WatchableFragment<T> : IWatchableFragment<IMediaDatum>
    {
        private readonly IList<IMediaDatum> iMediaData;
        private readonly uint iIndex;

        public WatchableFragment(uint aIndex, IEnumerable<T> aData, System.Func<T, IMediaDatum> aCreateMediaDatum)
        {
            iIndex = aIndex;

            iMediaData = new List<IMediaDatum>();

            // Keeps input order; a null aData throws here, because foreach needs an enumerable.
            foreach (var datum in aData)
            {
                iMediaData.Add(
                    aCreateMediaDatum(datum));
            }
        }

        public uint Index
        {
            get
            {
                return iIndex;
            }
        }

        public IEnumerable<IMediaDatum> Data
        {
            get
            {
                return iMediaData;
            }
        }
    }

    public class WatchableSnapshot<T> : IWatchableSnapshot<IMediaDatum>
    {
        private readonly ISnapshot<T> snapshot;
        private readonly IWatchableThread thread;
        private readonly System.Action snapshotChangedCallback;
        private readonly System.Action<System.Exception> errorCallback;
        private readonly System.Func<T, IMediaDatum> createMediaDatumFn;

        public WatchableSnapshot(IWatchableThread thread, ISnapshot<T> snapshot, System.Func<T, IMediaDatum> createMediaDatumFn, System.Action<System.Exception> errorCallback, System.Action snapshotChangedCallback)
        {
            this.thread = thread;
            this.snapshot = snapshot;
            this.createMediaDatumFn = createMediaDatumFn;
            this.errorCallback = errorCallback;
            this.snapshotChangedCallback = snapshotChangedCallback;
        }

        public uint Total
        {
            get { return snapshot.Total; }
        }

        /// <summary>
        /// Callers must handle a null Alpha.
        /// </summary>
        public IEnumerable<uint> Alpha
        {
            get { return null; }
        }

        public void Read(uint index, uint count, System.Threading.CancellationToken cancellationToken, System.Action<IWatchableFragment<IMediaDatum>> resultCallback)
        {
            // A zero count is reported through errorCallback rather than thrown, and the result
            // callback is not called for it.
            if (count == 0)
            {
                errorCallback(new System.Exception("Attempting to read nothing from a Snapshot"));
            }
            else if (index + count > Total)
            {
                // Rejects ranges that run past the end: for example, index 8 with count 5 and
                // Total 10 gives 13 > 10, so the read goes to errorCallback.
                errorCallback(new System.Exception("Attempting to read something outwith the contents of the Snapshot"));
            }
            else
            {
                // The same token goes to the underlying read; conversion and delivery are
                // scheduled on the watchable thread rather than run inside the fragment callback.
                snapshot.Read(index, count, cancellationToken,
                    fragmentResult =>
                    {
                        thread.Schedule(() =>
                        {
                            if (cancellationToken.IsCancellationRequested == false)
                            {
                                // Uses the requested index, not fragmentResult.Index.
                                var fragment = new WatchableFragment<T>(index, fragmentResult.Data, createMediaDatumFn);

                                // Checked again because createMediaDatumFn runs once per item, and
                                // cancellation can arrive during that work.
                                if (cancellationToken.IsCancellationRequested == false)
                                {
                                    resultCallback(fragment);
                                }
                            }
                        });
                    },
                    errorCallback,
                    snapshotChangedCallback);
            }
        }
    }
}
