using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Holds items in the order they were added and tells its watchers of each add and remove.
    /// </summary>
    public class WatchableUnordered<T> : IWatchableUnordered<T>, IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly List<T> iValues;
        private readonly List<IUnorderedWatcher<T>> iWatchers;

        public WatchableUnordered(IWatchableThread aThread)
        {
            iThread = aThread;
            iValues = new List<T>();
            iWatchers = new List<IUnorderedWatcher<T>>();
        }

        /// <summary>
        /// A copy, so it stays valid while the collection changes.
        /// </summary>
        public IEnumerable<T> Values
        {
            get { return iValues.ToArray(); }
        }

        public void Add(T aItem)
        {
            iThread.Assert();
            iValues.Add(aItem);
            foreach (IUnorderedWatcher<T> watcher in iWatchers.ToArray())
            {
                watcher.UnorderedAdd(aItem);
            }
        }

        /// <summary>
        /// Watchers are told only when the item was held.
        /// </summary>
        public void Remove(T aItem)
        {
            iThread.Assert();
            if (iValues.Remove(aItem))
            {
                foreach (IUnorderedWatcher<T> watcher in iWatchers.ToArray())
                {
                    watcher.UnorderedRemove(aItem);
                }
            }
        }

        public void AddWatcher(IUnorderedWatcher<T> aWatcher)
        {
            iThread.Assert();
            iWatchers.Add(aWatcher);
            aWatcher.UnorderedOpen();
            foreach (T item in iValues.ToArray())
            {
                aWatcher.UnorderedAdd(item);
            }
            aWatcher.UnorderedInitialised();
        }

        public void RemoveWatcher(IUnorderedWatcher<T> aWatcher)
        {
            iThread.Assert();
            if (iWatchers.Remove(aWatcher))
            {
                aWatcher.UnorderedClose();
            }
        }

        /// <summary>
        /// Drops the items and any watchers still added, without calling them.
        /// </summary>
        public void Dispose()
        {
            iWatchers.Clear();
            iValues.Clear();
        }

        public void Assert()
        {
            iThread.Assert();
        }

        public void Schedule(Action aAction)
        {
            iThread.Schedule(aAction);
        }

        public void Execute(Action aAction)
        {
            iThread.Execute(aAction);
        }
    }
}
