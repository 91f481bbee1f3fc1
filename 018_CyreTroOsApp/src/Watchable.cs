using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Holds a value and tells its watchers when Update changes it. Values are compared with the
    /// type's default equality, so updating to an equal value tells nobody.
    /// </summary>
    public class Watchable<T> : IWatchable<T>, IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly string iId;
        private readonly List<IWatcher<T>> iWatchers;
        private T iValue;

        public Watchable(IWatchableThread aThread, string aId, T aValue)
        {
            iThread = aThread;
            iId = aId;
            iValue = aValue;
            iWatchers = new List<IWatcher<T>>();
        }

        public string Id
        {
            get { return iId; }
        }

        public T Value
        {
            get { return iValue; }
        }

        /// <summary>
        /// Returns true when the value changed. Watchers get ItemUpdate with the new and the
        /// previous value, in the order they were added; Value already holds the new value.
        /// </summary>
        public bool Update(T aValue)
        {
            iThread.Assert();
            if (EqualityComparer<T>.Default.Equals(iValue, aValue))
            {
                return false;
            }
            T previous = iValue;
            iValue = aValue;
            // A copy, so a watcher may add or remove watchers from its callback.
            foreach (IWatcher<T> watcher in iWatchers.ToArray())
            {
                watcher.ItemUpdate(iId, aValue, previous);
            }
            return true;
        }

        public void AddWatcher(IWatcher<T> aWatcher)
        {
            iThread.Assert();
            iWatchers.Add(aWatcher);
            aWatcher.ItemOpen(iId, iValue);
        }

        public void RemoveWatcher(IWatcher<T> aWatcher)
        {
            iThread.Assert();
            if (iWatchers.Remove(aWatcher))
            {
                aWatcher.ItemClose(iId, iValue);
            }
        }

        /// <summary>
        /// Drops any watchers still added, without calling them.
        /// </summary>
        public void Dispose()
        {
            iWatchers.Clear();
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
