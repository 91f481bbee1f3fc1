using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Follows a watchable: for each value it disposes what it made for the previous one, then
    /// makes what aOpen gives for the new one (aOpen may give null).
    /// </summary>
    internal sealed class FollowWatcher<T> : IDisposable
    {
        private readonly IDisposable iWatcher;
        private IDisposable iInner;

        public FollowWatcher(IWatchable<T> aWatchable, Func<T, IDisposable> aOpen)
        {
            iWatcher = aWatchable.CreateWatcher(aValue =>
            {
                iInner?.Dispose();
                iInner = null;
                iInner = aOpen(aValue);
            });
        }

        public void Dispose()
        {
            iWatcher.Dispose();
            iInner?.Dispose();
            iInner = null;
        }
    }
}
