using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A fixed list of items that is read in ranges, possibly from a remote source. A change to the
    /// list comes as a new snapshot, not as a change to this one.
    /// </summary>
    public interface IWatchableSnapshot<T>
    {
        /// <summary>
        /// The number of items.
        /// </summary>
        uint Total { get; }

        /// <summary>
        /// An alphabetic index of the items, or null when the snapshot has none.
        /// </summary>
        IEnumerable<uint> Alpha { get; }

        /// <summary>
        /// Reads aCount items from aIndex and hands them to the callback as one fragment whose
        /// Index is aIndex.
        /// </summary>
        void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback);
    }
}
