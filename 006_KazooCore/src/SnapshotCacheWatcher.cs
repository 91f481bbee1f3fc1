/*
 * Forwards each item-cached notification from a view model's current snapshot to a callback,
 * passing the item's index and the item. When the view model reports a Snapshot property change,
 * the handler moves from the old snapshot to the new one inside the dispose handler's guard.
 * Dispose detaches from both the view model and the held snapshot.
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
    public class SnapshotCacheWatcher : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly DisposeHandler iDisposeHandler;

        private readonly ISnapshotViewModel<IMediaDatum> iViewModel;
        private IVirtualSnapshot<IMediaDatum> iSnapshot;

        private Action<uint, IMediaDatum> iLoaded;

        public SnapshotCacheWatcher(IWatchableThread aThread, ISnapshotViewModel<IMediaDatum> aViewModel, Action<uint, IMediaDatum> aLoaded)
        {
            this.iThread = aThread;
            this.iViewModel = aViewModel;
            this.iLoaded = aLoaded;
            this.iDisposeHandler = new DisposeHandler();

            this.iViewModel.PropertyChanged += WatchSnapshotProperty;
            HookUpSnapshot();
        }

        public void Dispose()
        {
            this.iDisposeHandler.Dispose();
            this.iViewModel.PropertyChanged -= WatchSnapshotProperty;
            // Clearing iSnapshot releases the reference once its handler is removed.
            if (this.iSnapshot != null)
            {
                this.iSnapshot.ItemCached -= ItemCached;
                this.iSnapshot = null;
            }
        }

        private void HookUpSnapshot()
        {
            this.iDisposeHandler.WhenNotDisposed(() =>
            {
                // A null Snapshot leaves the existing subscription in place rather than dropping
                // it.
                if (this.iViewModel.Snapshot != null)
                {
                    if (this.iSnapshot != null)
                    {
                        this.iSnapshot.ItemCached -= ItemCached;
                    }
                    this.iSnapshot = this.iViewModel.Snapshot;
                    if (this.iSnapshot != null)
                    {
                        this.iSnapshot.ItemCached += ItemCached;
                    }
                }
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
            // Notifications from a snapshot that is no longer the view model's current one are
            // ignored; the uint index is cast to int for ElementAt.
            if (iViewModel.Snapshot == iSnapshot)
            {
                IMediaDatum itm = iViewModel.Snapshot.ElementAt((int)index);
                Do.Assert(itm != null);
                this.iLoaded(index, itm);
            }
        }
    }
}
