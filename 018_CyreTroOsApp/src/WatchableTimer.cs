using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs its action on the watchable thread once after each FireIn. A Cancel or Dispose made on
    /// the watchable thread stops a firing that is still pending, even one already scheduled.
    /// </summary>
    public class WatchableTimer : IOneShotTimer
    {
        private readonly object iLock = new object();
        private readonly IWatchableThread iThread;
        private readonly Action iAction;
        private readonly SafeTimer iTimer;
        private uint iGeneration;
        // The generation whose firing is pending, or 0 when none is.
        private uint iArmed;

        public WatchableTimer(IWatchableThread aThread, Action aAction)
        {
            iThread = aThread;
            iAction = aAction;
            iTimer = new SafeTimer(Elapsed);
        }

        /// <summary>
        /// Replaces any pending firing.
        /// </summary>
        public void FireIn(TimeSpan aDelay)
        {
            lock (iLock)
            {
                iGeneration++;
                iArmed = iGeneration;
                iTimer.FireIn(aDelay);
            }
        }

        public void Cancel()
        {
            lock (iLock)
            {
                iArmed = 0;
                iTimer.Cancel();
            }
        }

        public void Dispose()
        {
            Cancel();
            iTimer.Dispose();
        }

        private void Elapsed()
        {
            uint generation;
            lock (iLock)
            {
                generation = iArmed;
            }
            iThread.Schedule(() =>
            {
                lock (iLock)
                {
                    if (generation == 0 || generation != iArmed)
                    {
                        return;
                    }
                    iArmed = 0;
                }
                iAction();
            });
        }
    }
}
