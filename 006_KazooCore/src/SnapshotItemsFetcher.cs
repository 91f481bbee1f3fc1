using System;
using System.Collections.Generic;
using System.Linq;
using Kazoo.Core.ViewModels.Types;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    /// <summary>
    /// Generic class which takes a ViewModel wrapper around a ISnapshot and an enumerable collection of indexes to fetch from the collection and calls back when all datums have loaded.
    /// </summary>
    public class SnapshotItemsFetcher : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly ISnapshotViewModel<IMediaDatum> iViewModel;
        private readonly IEnumerable<uint> iIndexes;
        private readonly DisposeHandler iDisposeHandler;
        
        private SnapshotCacheWatcher iCacheWatcher;
        private Action<IEnumerable<Tuple<uint, IMediaDatum>>> iLoadedCallback;
        private IList<CachedItem> iLoadedItems;
        
        private IVirtualSnapshot<IMediaDatum> iSnapshot;
        private bool iSnapshotUpdatedSinceLastCallback;

        public SnapshotItemsFetcher(IWatchableThread aThread, ISnapshotViewModel<IMediaDatum> aViewModel, IEnumerable<uint> aIndexes,
            Action<IEnumerable<Tuple<uint, IMediaDatum>>> aLoadedCallback)
        {
            iThread = aThread;
            iViewModel = aViewModel;
            iIndexes = aIndexes;
            iLoadedCallback = aLoadedCallback;
            iLoadedItems = new List<CachedItem>();
            iDisposeHandler = new DisposeHandler();

            // The snapshot might not be available yet since we are showing a blank screen until it arrives.
            aViewModel.PropertyChanged += WatchSnapshotProperty;
            // The snapshot may already exist, so try it straight away instead of waiting for the
            // first property change.
            HookupSnapshot();
        }

        private void WatchSnapshotProperty(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Snapshot")
            {
                HookupSnapshot();
            }
        }

        private void HookupSnapshot()
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                // A new snapshot resets every slot to an empty datum, so results from a previous
                // snapshot never mix with the current one.
                DisposeCacheWatcher();
                iLoadedItems.Clear();
                foreach (uint index in iIndexes)
                {
                    iLoadedItems.Add(new CachedItem{Index=index});
                }

                // This allows exactly one callback per snapshot; it is cleared after the callback
                // so that later cache events do not repeat it.
                iSnapshotUpdatedSinceLastCallback = true;
                iSnapshot = iViewModel.Snapshot;
                
                if (iSnapshot != null && iLoadedCallback != null)
                {
                    // The watcher passes later page loads into DatumLoaded. It is created before
                    // the synchronous pass below so that pages loaded from then on still reach
                    // DatumLoaded.
                    iCacheWatcher = new SnapshotCacheWatcher(iThread, iViewModel,DatumLoaded);
                    var snapshotCount = iSnapshot.Count;
                    foreach (uint index in iIndexes)
                    {
                        if (index < snapshotCount)
                        {
                            DatumLoaded(index, iSnapshot[(int)index]);
                        }
                        else
                        {
                            // An index beyond the count is reported as null. It then counts as
                            // done, so it cannot block the callback forever.
                            DatumLoaded(index, null);
                        }
                    }
                }
            });
        }

        private void DatumLoaded(uint aIndex, IMediaDatum aDatum)
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                if (aDatum != null)
                {
                    // The same index may be requested more than once, so every slot with that
                    // index gets the datum.
                    var items = iLoadedItems.Where(i => i.Index == aIndex);
                    foreach (var item in items)
                    {
                        item.Datum = aDatum;
                    }
                }

                // If we are still expecting the snapshot to have changed from our cached items then don't issue the callback until it has.
                // This is where the snapshot cache "page size" is misleading, where is the relevant page hasn't been downloaded yet still the chunks or pages that we expect to load at this point have come back null.
                if (!iSnapshotUpdatedSinceLastCallback)
                {
                    return;
                }

                // If any of the cached items are still null and the index less thab the the count of the snapshot then we are still waiting for that index to be cached.
                // If the index is higher than the count of the snapshot then this means the queue has change before individual chunks have been downloaded in the background.
                if (iLoadedItems.Any(item => item.Index < iSnapshot.Count && item.Datum == null))
                {
                    return;
                }
                
                // Only slots that have a datum are passed on, so the caller can get fewer tuples
                // than the indexes it asked for, or even none.
                iLoadedCallback(iLoadedItems.Where(i => i.Datum != null).Select(i => new Tuple<uint, IMediaDatum>(i.Index, i.Datum)));
                // After the callback nothing more is needed from this snapshot until the next
                // Snapshot change rebuilds the watcher.
                DisposeCacheWatcher();
                iSnapshotUpdatedSinceLastCallback = false;
            });
        }

        private void DisposeCacheWatcher()
        {
            if (iCacheWatcher != null)
            {
                iCacheWatcher.Dispose();
                iCacheWatcher = null;
            }
        }

        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iViewModel.PropertyChanged -= WatchSnapshotProperty;
            DisposeCacheWatcher();
            // Dropping the callback makes any later hookup skip creating a watcher.
            iLoadedCallback = null;
        }

        private class CachedItem
        {
            public uint Index;
            public IMediaDatum Datum;
        }
    }
}
