using System;
using System.Diagnostics;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the action, on a pool thread, at most once in each period: a signal after a quiet
    /// period runs it at once, and signals within a period are merged into one run at its end.
    /// </summary>
    public class ModeratorMaxRate : IModerator
    {
        private readonly object iLock = new object();
        private readonly uint iMaxRateMilliseconds;
        private readonly Action iAction;
        private readonly Timer iTimer;
        private readonly Stopwatch iSinceLastRun;
        private bool iPending;
        private bool iDisposed;

        public ModeratorMaxRate(uint aMaxRateMilliseconds, Action aAction)
        {
            iMaxRateMilliseconds = aMaxRateMilliseconds;
            iAction = aAction;
            iTimer = new Timer(_ => Fire());
            iSinceLastRun = new Stopwatch();
        }

        public void Signal()
        {
            lock (iLock)
            {
                if (iDisposed || iPending)
                {
                    return;
                }
                iPending = true;
                long wait = iSinceLastRun.IsRunning ? iMaxRateMilliseconds - iSinceLastRun.ElapsedMilliseconds : 0;
                iTimer.Change(Math.Max(0, wait), Timeout.Infinite);
            }
        }

        private void Fire()
        {
            lock (iLock)
            {
                if (iDisposed)
                {
                    return;
                }
                iPending = false;
                iSinceLastRun.Restart();
            }
            iAction();
        }

        public void Dispose()
        {
            lock (iLock)
            {
                iDisposed = true;
                iTimer.Dispose();
            }
        }
    }
}
