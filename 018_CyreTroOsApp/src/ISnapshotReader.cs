using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Follows the latest snapshot a session hands it and reads it page by page.
    /// </summary>
    public interface ISnapshotReader<T> : IUpdateableSessionModel<T>, IDisposable
    {
        IWatchable<INeverNull<IWatchableSnapshot<T>>> Snapshot { get; }
    }
}
