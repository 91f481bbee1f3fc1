using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Raises Elapsed on a thread-pool thread once the timeout passes with no NotifyAlive; after
    /// that it stays quiet until the next NotifyAlive or Start. NotifyAlive does nothing while
    /// stopped.
    /// </summary>
    public class Watchdog : IWatchdog, IDisposable
    {
        private readonly object iLock = new object();
        private readonly TimeSpan iTimeout;
        private readonly SafeTimer iTimer;
        private bool iStarted;

        public Watchdog(TimeSpan aTimeout)
        {
            iTimeout = aTimeout;
            iTimer = new SafeTimer(() => Elapsed?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler Elapsed;

        public void Start()
        {
            lock (iLock)
            {
                iStarted = true;
                iTimer.FireIn(iTimeout);
            }
        }

        public void Stop()
        {
            lock (iLock)
            {
                iStarted = false;
                iTimer.Cancel();
            }
        }

        public void NotifyAlive()
        {
            lock (iLock)
            {
                if (iStarted)
                {
                    iTimer.FireIn(iTimeout);
                }
            }
        }

        public void Dispose()
        {
            Stop();
            iTimer.Dispose();
        }
    }
}
