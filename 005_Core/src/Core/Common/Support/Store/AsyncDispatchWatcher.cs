/*
 * Sends store actions from a background task one at a time, in order. Dispatch enqueues under a
 * lock and starts a drain task only when none is running. The drain task dispatches actions until
 * the queue is empty or its token is cancelled. ClearQueuedActions cancels, replaces the token
 * source and empties the queue. Dispose only cancels. DispatchWithoutCancellation skips both the
 * queue and the token.
 */
namespace Core.Common.Support.Store
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using global::Redux;

    public class AsyncDispatchWatcher : IDisposable
    {
        protected readonly IStore store;

        private readonly object lockObj;
        private readonly Queue<IAction> actionQueue;
        
        private Task dispatchTask;

        private CancellationTokenSource cancellationTokenSource;

        public AsyncDispatchWatcher(IStore store)
        {
            this.store = store;
            this.dispatchTask = null;
            this.lockObj = new object();
            // 10 is only the starting capacity, and the queue grows as needed.
            this.actionQueue = new Queue<IAction>(10);
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        public void ClearQueuedActions()
        {
            // Cancelling stops a running drain loop at its next check. The new source gives later
            // Dispatch calls a live token.
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource.Dispose();
            this.cancellationTokenSource = new CancellationTokenSource();

            lock (this.lockObj)
            {
                // Clearing the task reference lets the next Dispatch start a fresh task instead of
                // treating the cancelled one as still running.
                this.dispatchTask = null;
                this.actionQueue.Clear();
            }
        }

        protected virtual Task Dispatch(IAction action)
        {
            lock (this.lockObj)
            {
                this.actionQueue.Enqueue(action);

                // Only one drain task runs at a time; new actions join the queue and a new task
                // starts only once the old one has found the queue empty or has finished.
                if (this.dispatchTask == null || this.dispatchTask.IsCompleted)
                {
                    this.dispatchTask = Task.Run(
                        this.ProcessActionQueue,
                        this.GetCancellationToken());
                }

                return this.dispatchTask;
            }
        }

        /// <summary>
        /// Runs on the thread pool with no queue and no token. It is not ordered with the queued
        /// actions, and cancellation cannot drop it.
        /// </summary>
        protected virtual Task DispatchWithoutCancellation(IAction action) => Task.Run(() => this.store.Dispatch(action));

        private CancellationToken GetCancellationToken()
        {
            // Once cancellation has been requested, an already-cancelled token is returned, so a
            // Task.Run given that token ends as cancelled without running the drain.
            return this.cancellationTokenSource != null && !this.cancellationTokenSource.IsCancellationRequested
                ? this.cancellationTokenSource.Token
                : new CancellationToken(true);
        }

        private void ProcessActionQueue()
        {
            var cancellationToken = this.GetCancellationToken();

            while (!cancellationToken.IsCancellationRequested)
            {
                IAction action = null;

                lock (this.lockObj)
                {
                    if (this.actionQueue.Count > 0)
                    {
                        action = this.actionQueue.Dequeue();
                    }
                    else if (this.dispatchTask != null && this.dispatchTask.Id == Task.CurrentId)
                    {
                        this.dispatchTask = null;
                    }
                }

                if (action == null)
                {
                    // An empty queue ends the task, and the next Dispatch starts another one.
                    return;
                }

                // Dispatching outside the lock lets callers keep queuing while the store handles
                // this action.
                this.store.Dispatch(action);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling stops the drain at its next check, and any actions still queued are
                // never dispatched.
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
            }
        }
    }
}
