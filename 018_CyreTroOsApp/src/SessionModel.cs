/*
 * Wraps each snapshot given to UpdateSnapshot in a new NeverNull and publishes it through one
 * Watchable, which callers read through Snapshot.
 */
using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Holds the latest snapshot of a session as a watchable; updated on the watchable thread.
    /// </summary>
    public class SessionModel<T> : IUpdateableSessionModel<T>, IDisposable
    {
        readonly Watchable<INeverNull<IWatchableSnapshot<T>>> iSnapshot;

        public SessionModel(IWatchableThread aThread)
        {
            // Starts with a wrapper made without a snapshot, so the watchable's own value is never
            // null.
            iSnapshot = new Watchable<INeverNull<IWatchableSnapshot<T>>>(aThread, "Snapshot", new NeverNull<IWatchableSnapshot<T>>());
        }

        public IWatchable<INeverNull<IWatchableSnapshot<T>>> Snapshot
        {
            get
            {
                return iSnapshot;
            }
        }

        public void UpdateSnapshot(IWatchableSnapshot<T> aSnapshot)
        {
            iSnapshot.Update(new NeverNull<IWatchableSnapshot<T>>(aSnapshot));
        }

        public void Dispose()
        {
            // Drops any watchers still added without telling them.
            iSnapshot.Dispose();
        }
    }
}
