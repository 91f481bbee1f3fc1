using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An ordered collection that watchers follow item by item, with indexes.
    /// </summary>
    public interface IWatchableOrdered<T> : IWatchableThread
    {
        IEnumerable<T> Values { get; }
        void AddWatcher(IOrderedWatcher<T> aWatcher);
        void RemoveWatcher(IOrderedWatcher<T> aWatcher);
    }
}
