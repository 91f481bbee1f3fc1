using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Raises Elapsed when, once started, no NotifyAlive has come for its timeout.
    /// </summary>
    public interface IWatchdog
    {
        event EventHandler Elapsed;
        void Start();
        void Stop();

        /// <summary>
        /// Restarts the timeout.
        /// </summary>
        void NotifyAlive();
    }
}
