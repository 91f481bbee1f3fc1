using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs queued actions one at a time, in the order they were enqueued. Dispose stops the queue.
    /// </summary>
    public interface ITaskQueue : IDisposable
    {
        void Enqueue(Action aAction);
    }
}
