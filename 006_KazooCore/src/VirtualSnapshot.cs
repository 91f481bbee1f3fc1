using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CyreTro.Os.App;
using meldaTo;

namespace Kazoo.Core
{
    /// <summary>
    /// Snapshot class that wraps an <c>ISnapshotPage</c>, reading from it <c>n</c> items at a time. 
    /// This class will then expose this ISnapshotList through the IList interface.
    /// </summary>
    /// <typeparam name="T">The type of the items in the list.</typeparam>
    public class VirtualSnapshot<T> : IVirtualSnapshot<T>, IList<T>, INotifyCollectionChanged, IList, IDisposable
    {
        /// <summary>
        /// Passed to ModeratorMaxRate as its rate setting for raising change events.
        /// </summary>
        private const uint kTimeout = 50;

        private readonly ISnapshotPager<T> iPager;

        private readonly IModerator iModerator;
        private readonly Dictionary<int, T> iCache;
        private readonly DisposeHandler iDisposeHandler = new DisposeHandler();
        private readonly ILog iLog;
        private readonly Queue<NotifyCollectionChangedEventArgs> iCollectionChangedEventQueue = new Queue<NotifyCollectionChangedEventArgs>();

        /// <summary>
        /// Constructor, you must pass in the thread to raise events on, the pager you wish to use, the log and an error callback
        /// </summary>
        /// <param name="aThread"></param>
        /// <param name="aPager"></param>
        /// <param name="aLog"></param>
        /// <param name="errorCallback"></param>
        public VirtualSnapshot(IWatchableThread aThread, ISnapshotPager<T> aPager, ILog aLog, Action<Exception> errorCallback)
        {
            this.iPager = aPager;
            // The pager is changed here: its errors from now on go to errorCallback.
            this.iPager.ErrorCallback = errorCallback;
            this.iLog = aLog;
            // Moderator signals are merged. When one fires, the drain runs on aThread and raises
            // every queued event there in arrival order, possibly several at a time.
            this.iModerator = new ModeratorMaxRate(kTimeout, () => aThread.Schedule(() =>
                {
                    while(this.iCollectionChangedEventQueue.Any())
                    {
                        this.RaiseCollectionResetEvent(this.iCollectionChangedEventQueue.Dequeue());
                    }
                }));
            iCache = new Dictionary<int, T>();
        }

        /// <summary>
        /// Dispose. This disposes of the virtual snapshot and the moderator. 
        /// </summary>
        public void Dispose()
        {
            // The dispose handler goes first, so Count and event raising stop before the moderator
            // is released.
            this.iDisposeHandler.Dispose();
            this.iModerator.Dispose();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event EventHandler<uint> ItemCached;

        /// <summary>
        /// Get the value at the index. If the data does not exist in the cache
        /// the value of T is returned to display the list and the callback is asynchronously triggered when the snapshot completes. 
        /// This can be dirupted by reordering the list before the pager has completed, in which case it misorders the data.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (this.iCache.ContainsKey(index))
                {
                    return this.iCache[index];
                }

                // On a miss, default is returned now and the item arrives later through the
                // callback. Every miss issues a Read, even one for an index already requested.
                this.iPager.Read((uint)index, item =>
                {
                    // When one index gets several responses, the first wins and later ones raise
                    // nothing.
                    if (this.iCache.ContainsKey(index))
                    {
                        return;
                    }

                    this.iCache[index] = item;

                    // The old value is default, which matches what the getter returned before
                    // loading.
                    this.iCollectionChangedEventQueue.Enqueue(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, default(T), index));
                    // Signalled rather than raised directly, so bursts of arriving items are
                    // rate-limited.
                    this.iModerator.Signal();

                    // ItemCached fires straight away in the callback, before the moderated
                    // CollectionChanged event for the same item.
                    if (this.ItemCached != null)
                    {
                        this.ItemCached.Invoke(this, (uint)index);
                    }
                });

                return default(T); // make sure it is of T but is null in case of a reference type.
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The long variant of indexer [int]. Setting you should throw <c>NotSupportedException</c> as its read only.
        /// </summary>
        object IList.this[int index]
        {
            get { return this[index];}
            set{throw new NotSupportedException();}
        }

        /// <summary>
        /// The total number of songs in the snapshots. This is the total recordset in the datastore. 
        /// Say we are fetching albums this is the total number of albums in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                
                // After dispose, this returns 0 and writes a log line instead of touching the
                // pager.
                if (!this.iDisposeHandler.WhenNotDisposed(() => count = (int)this.iPager.Total))
                {
                    this.iLog.Write("Get Count called on disposed virtual snapshot: see https://www.pivotaltracker.com/story/show/113251659");
                }
                
                return count;
            }
        }

        private void RaiseCollectionResetEvent(NotifyCollectionChangedEventArgs aEventArgs)
        {
            // After dispose, events are dropped, including ones already queued.
            this.iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (this.CollectionChanged != null)
                    {
                        this.CollectionChanged(this, aEventArgs);
                    }
                });
        }

        #region Unsupported IList Methods

        /// <summary>
        /// The long variant of Add. We don't support adding.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The long variant of Contains. We don't support this.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public bool Contains(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// We can't support this unless we can guarentee our dirty values are up to date. This would be an expensive operation of we are 
        /// in the middle of a load it may throw an NRE
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int IndexOf(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The long variant of Insert. We don't support this.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The long variant of Remove. We don't support this.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize
        {
            get { return true; }
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Searches the cached items for the first occurrence of the item. Items that have not been read yet are not found.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>The index of the item, or -1 if it is not in the cache.</returns>
        public int IndexOf(T item)
        {
            // A null item always gives -1. Only loaded items are searched, and Dictionary order is
            // unspecified, so with duplicates the key returned need not be the lowest.
            if (item != null)
            {
                var items = this.iCache.Where(v => v.Value.Equals(item));
                if (items.Any())
                {
                    return items.First().Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Insert. We don't support inserting into a snapshot.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Remove at. We don't support removing from a snapshot.
        /// </summary>
        /// <param name="index"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Add. We don't support adding to a snapshop.
        /// </summary>
        /// <param name="item"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clear. You can't clear a snapshot
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Contains. This is ofcurse not supported but remove. The dirty list may not bethe whole snapshot so can't validate anything
        /// and an async call would confuse the UI. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public bool Contains(T item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copy To. We don't support this.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Remove. This is not supported.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Supported InList methods

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// This is the IEnumerable iterator. 
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration throws, so consumers must use Count and the indexer.
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
