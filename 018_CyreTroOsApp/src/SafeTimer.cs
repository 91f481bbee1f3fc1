using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs its action on a thread-pool thread once after each FireIn. Cancel and Dispose drop a
    /// pending firing: once they return the action does not start, though a run that has already
    /// started goes on. The action runs outside the timer's lock, so it may call back into the
    /// timer and callers may hold their own locks while they Cancel.
    /// </summary>
    public class SafeTimer : IOneShotTimer
    {
        private readonly object iLock = new object();
        private readonly Action iAction;
        private Timer iTimer;
        private uint iGeneration;
        // The generation whose firing is pending, or 0 when none is.
        private uint iArmed;
        private bool iDisposed;

        public SafeTimer(Action aAction)
        {
            iAction = aAction;
        }

        public void FireIn(uint aMilliseconds)
        {
            FireIn(TimeSpan.FromMilliseconds(aMilliseconds));
        }

        /// <summary>
        /// Replaces any pending firing.
        /// </summary>
        public void FireIn(TimeSpan aDelay)
        {
            lock (iLock)
            {
                if (iDisposed)
                {
                    return;
                }
                iTimer?.Dispose();
                iGeneration++;
                iArmed = iGeneration;
                iTimer = new Timer(Elapsed, iGeneration, aDelay, Timeout.InfiniteTimeSpan);
            }
        }

        public void Cancel()
        {
            lock (iLock)
            {
                iArmed = 0;
                iTimer?.Dispose();
                iTimer = null;
            }
        }

        public void Dispose()
        {
            lock (iLock)
            {
                iDisposed = true;
                iArmed = 0;
                iTimer?.Dispose();
                iTimer = null;
            }
        }

        private void Elapsed(object aGeneration)
        {
            lock (iLock)
            {
                // A firing that was cancelled or replaced is dropped.
                if ((uint)aGeneration != iArmed)
                {
                    return;
                }
                iArmed = 0;
            }
            iAction();
        }
    }
}
