/*
 * Waits for the item at one fixed index of a view model's snapshot and hands it to a callback once
 * it is available. Each time the Snapshot property changes, a check is scheduled on the given
 * thread. An index past the end reports null, and an item already present is reported at once.
 * Otherwise the watcher subscribes to ItemCached and unsubscribes after delivering the item. The
 * boolean passed to the callback is true only for the first report.
 */
using System;
using System.ComponentModel;
using System.Linq;

using CyreTro.Os.App;

using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    // Monitors the cache of a snapshot and notifies if an item within the cache becomes available.
    // Waits for the ViewModel (and contained IVirtualSnapshot) to change before hooking up to the new snapshot to ensure that there isn't an issue with receiving outstanding callbacks when disposing.
    public class SnapshotItemCacheWatcher : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly DisposeHandler iDisposeHandler;

        private readonly ISnapshotViewModel<IMediaDatum> iViewModel;
        private IVirtualSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// Ensures Dispose detaches the PropertyChanged handler only once, even if it is called
        /// again.
        /// </summary>
        private bool iWatchingPropertyChanged;

        private Action<IMediaDatum, bool> iLoaded;
        private uint iIndex;
        /// <summary>
        /// True until the first callback; reports made after later snapshot changes pass false.
        /// </summary>
        private bool iInitialLoad;

        public SnapshotItemCacheWatcher(IWatchableThread aThread, ISnapshotViewModel<IMediaDatum> aViewModel, uint aIndex, Action<IMediaDatum, bool> aLoaded)
        {
            this.iThread = aThread;
            this.iViewModel = aViewModel;
            this.iIndex = aIndex;
            this.iLoaded = aLoaded;
            this.iInitialLoad = true;
            this.iDisposeHandler = new DisposeHandler();
            this.iWatchingPropertyChanged = true;

            this.iViewModel.PropertyChanged += WatchSnapshotProperty;
            HookUpSnapshot();
        }

        public void Dispose()
        {
            this.iDisposeHandler.Dispose();
            if (this.iWatchingPropertyChanged)
            {
                this.iViewModel.PropertyChanged -= WatchSnapshotProperty;
                this.iWatchingPropertyChanged = false;
            }
            if (this.iSnapshot != null)
            {
                this.iSnapshot.ItemCached -= ItemCached;
                this.iSnapshot = null;
            }
        }

        private void HookUpSnapshot()
        {

            // The check runs later on iThread, not inside the constructor or the PropertyChanged
            // handler.
            this.iThread.Schedule(() =>
            {

                this.iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (this.iViewModel.Snapshot != null)
                    {
                        if (this.iSnapshot != null)
                        {
                            this.iSnapshot.ItemCached -= ItemCached;
                        }
                        this.iSnapshot = this.iViewModel.Snapshot;
                        // An index past the end reports null: with Count 5 and index 5, the
                        // callback gets null.
                        if (this.iSnapshot.Count <= this.iIndex)
                        {
                            this.iLoaded(null, iInitialLoad);
                            this.iInitialLoad = false;
                        }
                        else
                        {
                            IMediaDatum itm = this.iViewModel.Snapshot.ElementAt((int)this.iIndex);
                            if (itm != null)
                            {
                                this.iLoaded(itm, iInitialLoad);
                                this.iInitialLoad = false;
                            }
                            else
                            {
                                // The slot exists but is not cached yet, so the item is awaited
                                // through ItemCached.
                                this.iSnapshot.ItemCached += ItemCached;
                            }
                        }
                    }
                });
            });
        }

        private void WatchSnapshotProperty(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Snapshot")
            {
                HookUpSnapshot();
            }
        }

        private void ItemCached(object sender, uint index)
        {
            // Only this index on the current snapshot counts; with index 3, caching of index 2 is
            // ignored.
            if (iViewModel.Snapshot == iSnapshot && index == iIndex)
            {
                IMediaDatum itm = iViewModel.Snapshot.ElementAt((int)index);
                Do.Assert(itm != null);
                // Unsubscribing before the callback means the item is delivered once per snapshot.
                this.iSnapshot.ItemCached -= ItemCached;
                this.iLoaded(itm, iInitialLoad);
                this.iInitialLoad = false;
            }
        }
    }
}
