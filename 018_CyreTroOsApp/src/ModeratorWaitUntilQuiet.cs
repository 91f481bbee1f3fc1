/*
 * Debounces signals with one one-shot timer. Every Signal restarts the countdown for the quiet
 * period, so the action runs only after signals have stopped for that long. Dispose sets a flag
 * under the same lock and disposes the timer, so no later Signal restarts it, and a callback
 * already running returns before the action.
 */
using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the action once, on a pool thread, when no signal has come for the given time; each
    /// signal restarts the wait.
    /// </summary>
    public class ModeratorWaitUntilQuiet : IModerator
    {
        private readonly object iLock = new object();
        private readonly uint iQuietMilliseconds;
        private readonly Action iAction;
        private readonly Timer iTimer;
        private bool iDisposed;

        public ModeratorWaitUntilQuiet(uint aQuietMilliseconds, Action aAction)
        {
            iQuietMilliseconds = aQuietMilliseconds;
            iAction = aAction;
            // The timer is created unstarted; nothing fires until the first Signal.
            iTimer = new Timer(_ => Fire());
        }

        public void Signal()
        {
            lock (iLock)
            {
                if (!iDisposed)
                {
                    // A period of Timeout.Infinite makes each start fire once; calling Change
                    // again before it fires restarts the full wait.
                    iTimer.Change(iQuietMilliseconds, Timeout.Infinite);
                }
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
            }
            // Runs outside the lock, so a Signal during the action is not blocked and can lead to
            // another run on another pool thread.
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
