using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A collection without order that watchers follow item by item.
    /// </summary>
    public interface IWatchableUnordered<T> : IWatchableThread
    {
        IEnumerable<T> Values { get; }
        void AddWatcher(IUnorderedWatcher<T> aWatcher);
        void RemoveWatcher(IUnorderedWatcher<T> aWatcher);
    }
}
