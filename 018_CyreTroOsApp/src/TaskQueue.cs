/*
 * Runs queued actions one at a time, in order, on a single background task that the constructor
 * starts. A semaphore counts the pending actions, and the lock guards the queue and the disposed
 * flag. Dispose adds one extra release, so the worker runs what is already queued and then exits
 * on finding the queue empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public class TaskQueue : ITaskQueue
    {
        public TaskQueue(meldaTo.ILog aLog)
        {
            iLog = aLog;
            iSemaphore = new Semaphore(0, Int32.MaxValue);
            iLockObject = new Object();
            iActionQueue = new Queue<Action>();
            iTask = Task.Run(() => Run());
        }

        /// <summary>
        /// Must not be called from inside a queued action: it waits for the worker task, which
        /// would then be waiting on itself.
        /// </summary>
        public void Dispose()
        {
            lock(iLockObject)
            {
                // Set under the lock, so any Enqueue after this sees it and adds no action or
                // release.
                iDisposed = true;
                // Release semaphore so waits are allowed to exit
                iSemaphore.Release();
            }
            // Wait for task to complete
            iTask.Wait();
            // Release resources
            iSemaphore.Dispose();
        }

        public void Enqueue(Action aAction)
        {
            lock(iLockObject)
            {
                // Actions enqueued after Dispose are dropped without running or any error.
                if (iDisposed)
                {
                    return;
                }
                iActionQueue.Enqueue(aAction);
                iSemaphore.Release();
            }
        }

        private void Run()
        {
            while(true)
            {
                // Each wake uses one release: either the one from a queued action or the final one
                // from Dispose.
                iSemaphore.WaitOne();
                Action action;
                lock(iLockObject)
                {
                    // The queue can be empty after a wake only through Dispose's release, because
                    // each Enqueue adds one item and one release together.
                    if (iActionQueue.Count == 0)
                    {
                        // Exit task
                        return;
                    }
                    action = iActionQueue.Dequeue();
                }
                try
                {
                    // Runs outside the lock, so a running action can call Enqueue without
                    // blocking.
                    action();
                }
                catch (Exception e)
                {
                    // The exception is logged and the loop goes on, so actions queued after it
                    // still run.
                    iLog.With("TaskQueue", "TaskQueue").Write($"Unhandled exception: {e}");
                }
            }
        }

        private Semaphore iSemaphore;
        private Object iLockObject;
        private Queue<Action> iActionQueue;
        private Task iTask;
        private readonly meldaTo.ILog iLog;
        private bool iDisposed;
    }
}
