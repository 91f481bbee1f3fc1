using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Reads single items of a snapshot, fetching them a page at a time.
    /// </summary>
    public interface ISnapshotPager<T> : IDisposable
    {
        uint Total { get; }

        /// <summary>
        /// Receives the failures of page reads.
        /// </summary>
        Action<Exception> ErrorCallback { set; }

        /// <summary>
        /// Hands the item at aIndex to aCallback on the watchable thread, at once when its page is held.
        /// </summary>
        void Read(uint aIndex, Action<T> aCallback);
    }
}
