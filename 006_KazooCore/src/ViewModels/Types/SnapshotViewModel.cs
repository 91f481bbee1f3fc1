/*
 * Base for view models that page through a virtual snapshot of items and can show an index list
 * beside it. CreateReader builds a SnapshotReader on the model's watchable thread and hands it
 * UpdateSnapshot as its update callback. UpdateSnapshot recomputes the loading, empty and index
 * state and raises change notifications for all five exposed properties. Disposal is guarded by a
 * flag so a second Dispose does nothing, and OnInitialised asserts that the model was not disposed
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using CyreTro.Os.App;
using Kazoo.Core.Models;

namespace Kazoo.Core.ViewModels.Types
{
    public abstract class SnapshotViewModel<T, TNavigationParameters> : NavigableViewModel<TNavigationParameters>, ISnapshotViewModel<T>, IDisposable where TNavigationParameters : class, INavigationParameters
    {
        public SnapshotViewModel(IModel aModel)
            : base(aModel)
        {
            // Stays loading until UpdateSnapshot receives a non-null snapshot.
            iLoading = true;
            iIsEmpty = false;
            iHasIndexList = false;

            iDisposeHandler = new DisposeHandler();
        }

        protected override void OnInitialised()
        {
            Do.Assert(!disposed);
            base.OnInitialised();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iDisposeHandler.Dispose();
                }
            }
        }

        public bool IsEmpty => iIsEmpty;
        public bool HasIndexList => iHasIndexList;
        public virtual bool Loading => iLoading;
        public virtual IVirtualSnapshot<T> Snapshot => iSnapshot;
        public virtual IEnumerable<uint> IndexList => iIndexList;

        protected ISnapshotReader<T> CreateReader()
        {
            // Uses a no-op cleanup action.
            return CreateReader(b => { });
        }

        protected ISnapshotReader<T> CreateReader(Action<T> aActionCleanup)
        {
            return new SnapshotReader<T>(
                iModel.WatchableThread
                , iModel.Log
                , SnapshotPageSize
                , UpdateSnapshot
                , CreateDefaultItem
                , aActionCleanup
                , ex =>
                {
                    // Errors are dropped when no ErrorCallback has been set.
                    ErrorCallback?.Invoke(ex);
                });
        }

        protected Action<Exception> ErrorCallback { private get; set; }

        // number of items to show in the index list, if only a few items
        // are available in the snapshot then presenting an index list is useless
        // as it will be smaller than the page size, page sizes default to 100
        // so a value of 20 allows this to leverage the default
        private const uint kNumItemsToShowIndexList = 20;
        protected virtual uint SnapshotPageSize => kDefaultPageSize;
        protected virtual T CreateDefaultItem()
        {
            // Subclasses whose reader needs default items must override this; the base asserts if
            // it is ever called.
            Do.Assert(false);
            return default(T);
        }

        protected virtual void UpdateSnapshot(VirtualSnapshot<T> aSnapshot, IEnumerable<uint> aAlphaMap = null)
        {
            // A null snapshot means still loading, and IsEmpty is then false rather than true.
            iLoading = aSnapshot == null;
            iIndexList = ConvertToIndexList(aSnapshot, aAlphaMap);
            iSnapshot = aSnapshot;
            iIsEmpty = aSnapshot != null && aSnapshot.Count == 0;
            // With a null snapshot the index list is also null, so the short-circuit keeps Count()
            // from running on null. Example: a snapshot of 15 items with an alpha map produces an
            // index list, but HasIndexList stays false because 15 is not above 20.
            iHasIndexList = iIndexList != null && aSnapshot.Count() > kNumItemsToShowIndexList;

            if (aSnapshot != null && aSnapshot.Count() <= kNumItemsToShowIndexList && iIndexList != null)
            {
                iModel.Log.Write($"Available AlphaMap is hidden because snapshot count of {aSnapshot.Count()} <= minimum threshold of {kNumItemsToShowIndexList}");
            }

            RaisePropertyChanged(() => Loading);
            RaisePropertyChanged(() => IndexList);
            RaisePropertyChanged(() => Snapshot);
            RaisePropertyChanged(() => IsEmpty);
            RaisePropertyChanged(() => HasIndexList);
        }

        /// <summary>
        /// Turns per-group counts into starting positions with a running sum. Example: alpha map
        /// {3, 2, 0} over 5 items gives {0, 3, 4}. The last start would be 5, which equals the
        /// count, so it is pulled back to the last item, 4.
        /// </summary>
        private IEnumerable<uint> ConvertToIndexList(VirtualSnapshot<T> aSnapshot, IEnumerable<uint> aAlphaMap)
        {
            if (aSnapshot == null || aAlphaMap == null)
            {
                return null;
            }

            uint n = 0;
            var snapshotCount = aSnapshot.Count();
            var indexList = new List<uint>();
            
            foreach (var val in aAlphaMap)
            {
                // Only an exact match is clamped. A start beyond the count, or any start when the
                // snapshot is empty, is added unchanged.
                if (snapshotCount > 0 && n == snapshotCount)
                {
                    indexList.Add(n - 1);
                }
                else
                {
                    indexList.Add(n);
                }
                n += val;
            }

            return indexList;
        }

        // 100 is the maximum page size (in terms of library items) supported by DS
        private const uint kDefaultPageSize = 100;
        private bool iIsEmpty;
        private bool iHasIndexList;
        private bool iLoading;
        private IVirtualSnapshot<T> iSnapshot;
        private IEnumerable<uint> iIndexList;
        protected DisposeHandler iDisposeHandler;
        private bool disposed;
    }
}
