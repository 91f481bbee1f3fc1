using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Holds items in a given order and tells its watchers of each add, move and remove, with the
    /// indexes involved.
    /// </summary>
    public class WatchableOrdered<T> : IWatchableOrdered<T>, IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly List<T> iValues;
        private readonly List<IOrderedWatcher<T>> iWatchers;

        public WatchableOrdered(IWatchableThread aThread)
        {
            iThread = aThread;
            iValues = new List<T>();
            iWatchers = new List<IOrderedWatcher<T>>();
        }

        /// <summary>
        /// A copy, so it stays valid while the collection changes.
        /// </summary>
        public IEnumerable<T> Values
        {
            get { return iValues.ToArray(); }
        }

        /// <summary>
        /// Inserts the item so that it has the given index; an index past the end throws.
        /// </summary>
        public void Add(T aItem, uint aIndex)
        {
            iThread.Assert();
            iValues.Insert((int)aIndex, aItem);
            foreach (IOrderedWatcher<T> watcher in iWatchers.ToArray())
            {
                watcher.OrderedAdd(aItem, aIndex);
            }
        }

        /// <summary>
        /// Moves the item so that it has the given index once the move is done.
        /// </summary>
        public void Move(T aItem, uint aIndex)
        {
            iThread.Assert();
            int from = iValues.IndexOf(aItem);
            iValues.RemoveAt(from);
            iValues.Insert((int)aIndex, aItem);
            foreach (IOrderedWatcher<T> watcher in iWatchers.ToArray())
            {
                watcher.OrderedMove(aItem, (uint)from, aIndex);
            }
        }

        /// <summary>
        /// Watchers are told only when the item was held.
        /// </summary>
        public void Remove(T aItem)
        {
            iThread.Assert();
            int index = iValues.IndexOf(aItem);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes the items from the last to the first, so each index told is still valid.
        /// </summary>
        public void Clear()
        {
            iThread.Assert();
            for (int i = iValues.Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
        }

        private void RemoveAt(int aIndex)
        {
            T item = iValues[aIndex];
            iValues.RemoveAt(aIndex);
            foreach (IOrderedWatcher<T> watcher in iWatchers.ToArray())
            {
                watcher.OrderedRemove(item, (uint)aIndex);
            }
        }

        public void AddWatcher(IOrderedWatcher<T> aWatcher)
        {
            iThread.Assert();
            iWatchers.Add(aWatcher);
            aWatcher.OrderedOpen();
            T[] values = iValues.ToArray();
            for (int i = 0; i < values.Length; i++)
            {
                aWatcher.OrderedAdd(values[i], (uint)i);
            }
            aWatcher.OrderedInitialised();
        }

        public void RemoveWatcher(IOrderedWatcher<T> aWatcher)
        {
            iThread.Assert();
            if (iWatchers.Remove(aWatcher))
            {
                aWatcher.OrderedClose();
            }
        }

        /// <summary>
        /// Drops the items and any watchers still added, without calling them.
        /// </summary>
        public virtual void Dispose()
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
