/*
 * Serves single items of a snapshot by reading whole pages and caching them, with all state
 * touched on the watchable thread. A Read for a cached page answers at once; one for a page
 * already being read queues its callback; otherwise it starts a snapshot read and queues the
 * callback under that page. The result is scheduled back onto the thread as PageRead, which pads
 * the page, caches it, evicts the oldest pages beyond the cache size and runs the queued
 * callbacks. Dispose cancels outstanding reads and cleans up every cached page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Reads a snapshot a page at a time and keeps the last aCacheSize pages. Items missing from a
    /// page read are made with aCreateMissingItem; items of a page dropped from the cache, or of
    /// all pages on Dispose, go to aCleanup.
    /// </summary>
    public class SnapshotPager<T> : ISnapshotPager<T>
    {
        readonly IWatchableThread iThread;
        readonly IWatchableSnapshot<T> iSnapshot;
        readonly uint iPageSize;
        readonly int iCacheSize;
        readonly Func<T> iCreateMissingItem;
        readonly Action<T> iCleanup;
        readonly CancellationTokenSource iCancel = new CancellationTokenSource();
        readonly Dictionary<uint, T[]> iPages = new Dictionary<uint, T[]>();
        readonly LinkedList<uint> iPageOrder = new LinkedList<uint>();
        readonly Dictionary<uint, List<Action>> iPending = new Dictionary<uint, List<Action>>();

        public SnapshotPager(IWatchableThread aThread, IWatchableSnapshot<T> aSnapshot, uint aPageSize, int aCacheSize, Func<T> aCreateMissingItem, Action<T> aCleanup)
        {
            iThread = aThread;
            iSnapshot = aSnapshot;
            iPageSize = aPageSize;
            iCacheSize = aCacheSize;
            iCreateMissingItem = aCreateMissingItem;
            iCleanup = aCleanup;
        }

        public uint Total
        {
            get
            {
                return iSnapshot.Total;
            }
        }

        public Action<Exception> ErrorCallback { private get; set; }

        public void Read(uint aIndex, Action<T> aCallback)
        {
            iThread.Assert();
            // With page size 50, index 123 falls in page 2 at offset 123 - 100 = 23.
            uint page = aIndex / iPageSize;
            // The page is looked up when deliver runs, not when it is made, so queued callbacks
            // read the page cached by PageRead.
            Action deliver = () => aCallback(iPages[page][aIndex - page * iPageSize]);
            if (iPages.ContainsKey(page))
            {
                deliver();
                return;
            }
            List<Action> pending;
            if (iPending.TryGetValue(page, out pending))
            {
                pending.Add(deliver);
                return;
            }
            iPending[page] = new List<Action> { deliver };
            uint start = page * iPageSize;
            // The last page may be short: with Total 120 and page size 50, page 2 starts at 100
            // and reads Math.Min(50, 20) = 20 items.
            uint count = Math.Min(iPageSize, Total - start);
            try
            {
                // The fragment is handed back through Schedule so that PageRead runs on the
                // watchable thread with the rest of the state.
                iSnapshot.Read(start, count, iCancel.Token, fragment => iThread.Schedule(() => PageRead(page, count, fragment)));
            }
            catch (Exception e)
            {
                // Dropping the pending entry lets a later Read of this page try again; callbacks
                // queued for it are never called.
                iPending.Remove(page);
                ErrorCallback?.Invoke(e);
            }
        }

        void PageRead(uint aPage, uint aCount, IWatchableFragment<T> aFragment)
        {
            // After Dispose, late fragments are ignored, so nothing is cached once cleanup has
            // run.
            if (iCancel.IsCancellationRequested)
            {
                return;
            }
            // Data beyond the requested count is ignored; a short fragment is filled up, so with
            // count 20 and 15 items returned, 5 come from iCreateMissingItem.
            T[] items = aFragment.Data.Take((int)aCount).ToArray();
            if (items.Length < aCount)
            {
                items = items.Concat(Enumerable.Range(0, (int)aCount - items.Length).Select(i => iCreateMissingItem())).ToArray();
            }
            iPages[aPage] = items;
            // Pages are ordered by arrival, and a cache hit does not move a page, so eviction is
            // first in, first out.
            iPageOrder.AddLast(aPage);
            // With a cache size of 0 or less the page just read is evicted at once, which the
            // check below catches.
            while (iPageOrder.Count > iCacheSize)
            {
                Drop(iPageOrder.First.Value);
            }
            List<Action> pending = iPending[aPage];
            iPending.Remove(aPage);
            // Queued callbacks run only if the page is still cached after eviction.
            if (iPages.ContainsKey(aPage))
            {
                pending.ForEach(deliver => deliver());
            }
        }

        void Drop(uint aPage)
        {
            iPageOrder.Remove(aPage);
            // Filler items made for short pages are cleaned up like the others.
            foreach (T item in iPages[aPage])
            {
                iCleanup(item);
            }
            iPages.Remove(aPage);
        }

        public void Dispose()
        {
            iCancel.Cancel();
            while (iPageOrder.Count > 0)
            {
                Drop(iPageOrder.First.Value);
            }
        }
    }
}
