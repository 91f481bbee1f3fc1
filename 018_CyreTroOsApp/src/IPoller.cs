using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Polls while started. Stop cancels the token of a poll that is still running.
    /// </summary>
    public interface IPoller : IDisposable
    {
        void Start();
        void Stop();

        /// <summary>
        /// Polls now, when started, instead of waiting for the next poll.
        /// </summary>
        void Check();
    }
}
