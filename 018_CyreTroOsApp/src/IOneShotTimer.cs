using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A timer that runs its action once per FireIn. What Poller asks of the timer its factory
    /// makes, a SafeTimer or a WatchableTimer.
    /// </summary>
    public interface IOneShotTimer : IDisposable
    {
        /// <summary>
        /// Runs the action once, after the delay. A later FireIn replaces the earlier one.
        /// </summary>
        void FireIn(TimeSpan aDelay);

        /// <summary>
        /// Drops a pending firing.
        /// </summary>
        void Cancel();
    }
}
