using System;
using System.Linq;
using Kazoo.Core.ViewModels.Types;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    /// <summary>
    /// Queue view models load items in large chunks or pages of items rather than one by one.
    /// This makes indexing of an item in the queue rather that snapshot more complicated since we don't know it's position until the page is downloader.
    /// This is required for commands such as play next and add next since we need to add the media datum at a specific index in the queue.
    /// Ideally when the page is downloaded we would version the queue and retranslate the index to account for additions in the queue before the item.
    /// Downloading a page of items takes ~100ms and with this we can't account for that time that user may have added or removed items before the item in the queue.
    /// So ultimately this class waits for the chunk containing the item in the queue to be loaded in and then check it still exists in the current index then it reports so otherwise continues to wait for the next relevant chunk.
    /// </summary>
    public class SnapshotItemIndexTracker : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ISnapshotViewModel<IMediaDatum> iViewModel;
        private IVirtualSnapshot<IMediaDatum> iContainerSnapshot;
        private bool iWatchingPropertyChanged;

        private IMediaDatum iSelectedItem;
        private int iCurrentIndex;
        private readonly Action<int> iIndexUpdated;

        public SnapshotItemIndexTracker(IWatchableThread aThread, ISnapshotViewModel<IMediaDatum> aViewModel, IMediaDatum aSelectedItem, Action<int> aIndexUpdated)
        {
            iThread = aThread;
            iViewModel = aViewModel;
            // -1 means the selected item's position is not known yet; any real index differs from
            // it, so the first found position is always reported through the callback.
            iCurrentIndex = -1;
            iSelectedItem = aSelectedItem;
            iIndexUpdated = aIndexUpdated;
            iDisposeHandler = new DisposeHandler();
            iWatchingPropertyChanged = true;
            // Subscribe before the first hookup so a snapshot that arrives while the first
            // scheduled hookup is pending still triggers another hookup.
            iViewModel.PropertyChanged += WatchSnapshotProperty;
            HookUpSnapshot();
        }

        public void Dispose()
        {
            iDisposeHandler.Dispose();
            if (iWatchingPropertyChanged)
            {
                this.iViewModel.PropertyChanged -= WatchSnapshotProperty;
                iWatchingPropertyChanged = false;
            }

            if (iContainerSnapshot != null)
            {
                iContainerSnapshot.ItemCached -= ItemCached;
                iContainerSnapshot = null;
            }
        }

        private void HookUpSnapshot()
        {
            // Hookup runs on the watchable thread and checks for dispose inside, so a hookup
            // queued just before Dispose does nothing once it finally runs.
            iThread.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (iViewModel.Snapshot != null)
                    {
                        // Remove any previous item cached listeners since we may be switching from one container to another.
                        if (iContainerSnapshot != null)
                        {
                            iContainerSnapshot.ItemCached -= ItemCached;
                        }

                        iContainerSnapshot = iViewModel.Snapshot;

                        // An empty queue cannot hold the selected item, so report -1 and skip
                        // listening for cached pages.
                        if (iContainerSnapshot.Count == 0)
                        {
                            UpdateCurrentIndex(-1);
                            return;
                        }

                        // Immediate check if we have the selected item loaded in the queue already.
                        var index = iContainerSnapshot.IndexOf(iSelectedItem);
                        if (index != -1)
                        {
                            UpdateCurrentIndex(index);
                            return;
                        }

                        // Since chunks or pages get loaded in randomly and asynchronously we need to respond to the item cached events.
                        iContainerSnapshot.ItemCached += ItemCached;

                        // Page may already be cached and the index hasn't changed so load that page.
                        if (iCurrentIndex != -1 && iCurrentIndex < iContainerSnapshot.Count)
                        {
                            // Get this item which caches it so our item cached listener responds and we check if it's our selected item.
                            var dummy = iViewModel.Snapshot.ElementAt(iCurrentIndex);
                        }
                        else
                        {
                            // If we don't have the item in the queue by an index that doesn't exist then we don't expect, otherwise this case is where the index of the selected item has changed.
                            UpdateCurrentIndex(-1);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// The snapshot in our view model may not be immediately available when we construct since it's translated asynchronously.
        /// </summary>
        private void WatchSnapshotProperty(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Snapshot")
            {
                HookUpSnapshot();
            }
        }

        /// <summary>
        /// As chunks or pages are loaded in from the queue snapshot we look for the selected item to arrive. As soon as it does we can find it's index very quickly by the page it arrives in.
        /// </summary>
        private void ItemCached(object sender, uint index)
        {
            // Events can still come from a snapshot that has since been replaced, and their
            // indexes would refer to the old queue, so only events from the current snapshot
            // count.
            if (iViewModel.Snapshot == iContainerSnapshot)
            {
                var item = iViewModel.Snapshot.ElementAt((int)index);
                Do.Assert(item != null);

                // Items are matched by Id rather than by reference, because each new snapshot can
                // hold different objects for the same item.
                if (item.Id == iSelectedItem.Id)
                {
                    // Unsubscribe once the item is found so that later pages loading cannot move
                    // the reported index.
                    iContainerSnapshot.ItemCached -= ItemCached;
                    UpdateCurrentIndex((int) index);
                }
                else
                {
                    // The last known index now holds a different item, so the old position is out
                    // of date; report -1 and keep waiting for the page that holds it.
                    if (index == iCurrentIndex)
                    {
                        // Case where the index is the same but a different item than expect, must have changed before un upcoming page load.
                        if (item.Id != iSelectedItem.Id)
                        {
                            UpdateCurrentIndex(-1);
                        }
                    }
                }
            }
        }

        private void UpdateCurrentIndex(int aIndex)
        {
            // Duplicate values are dropped, so the callback only runs when the index actually
            // changes.
            if (aIndex == iCurrentIndex)
            {
                return;
            }

            iCurrentIndex = aIndex;
            iIndexUpdated(iCurrentIndex);
        }
    }
}
