using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The one thread on which watchables are read, updated and watched.
    /// </summary>
    public interface IWatchableThread
    {
        /// <summary>
        /// Fails when called off the watchable thread.
        /// </summary>
        void Assert();

        /// <summary>
        /// Queues the action to run later on the watchable thread, never inside the caller.
        /// </summary>
        void Schedule(Action aAction);

        /// <summary>
        /// Runs the action on the watchable thread and returns once it has run.
        /// </summary>
        void Execute(Action aAction);
    }
}
