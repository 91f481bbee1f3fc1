using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A fixed list of items as a service reads it; MediaSupervisor shows it to watchers as an
    /// IWatchableSnapshot.
    /// </summary>
    public interface IMediaClientSnapshot<T>
    {
        uint Total { get; }
        /// <summary>
        /// An alphabetic index of the items, or null when there is none.
        /// </summary>
        IEnumerable<uint> Alpha { get; }
        /// <summary>
        /// Reads aCount items from aIndex and calls back on the watchable thread, unless the token
        /// is cancelled first.
        /// </summary>
        void Read(CancellationToken aCancellationToken, uint aIndex, uint aCount, Action<IEnumerable<T>> aCallback);
    }
}
