using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The items of one snapshot read, starting at Index in the snapshot.
    /// </summary>
    public interface IWatchableFragment<T>
    {
        uint Index { get; }
        IEnumerable<T> Data { get; }
    }
}
