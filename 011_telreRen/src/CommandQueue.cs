/*
 * Runs batches of commands one batch at a time, in the order they were sent. Send turns each
 * command into an Action through the handler given at construction. It wraps the batch in a
 * QueueItem whose tasks are chained in order, enqueues it and returns the tasks at once.
 * ServiceQueue starts the head batch only when no batch is current; that batch's completion
 * callback clears iCurrent and services the queue again. All access to the queue and iCurrent
 * happens under iLock, and Dispose cancels a token that reaches every batch through a linked
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace telreRen
{
    public sealed class CommandQueue : ICommandQueue
    {
        public CommandQueue(Func<ICommand, Action> aHandler)
        {
            iHandler = aHandler;
            iCommandQueue = new Queue<QueueItem>();
            iLock = new object();
            iDisposed = false;
            iCancellationTokenSource = new CancellationTokenSource();
        }

        public IEnumerable<Task> Send(IEnumerable<ICommand> aCommands)
        {
            lock (iLock)
            {
                Do.Assert(!iDisposed);

                var actions = new List<Action>();
                foreach (ICommand c in aCommands)
                {
                    // The handler runs here, under the lock and on the sending thread; only the
                    // Action it returns runs later on a task.
                    actions.Add(iHandler(c));
                }

                var item = new QueueItem(actions, iCancellationTokenSource.Token);
                var tasks = item.Tasks;

                iCommandQueue.Enqueue(item);

                // Monitor locks are reentrant, so this nested lock does not block; the new batch
                // starts straight away only if nothing is running.
                ServiceQueue();

                return tasks;
            }
        }

        private void ServiceQueue()
        {
            lock (iLock)
            {
                if (!iDisposed && iCurrent == null && iCommandQueue.Count > 0)
                {
                    iCurrent = iCommandQueue.Dequeue();

                    foreach (var task in iCurrent.Tasks)
                    {
                        Do.Assert(task.Status != TaskStatus.Running && task.Status != TaskStatus.WaitingToRun && task.Status != TaskStatus.RanToCompletion);
                    }

                    iCurrent.Start(() =>
                    {
                        lock (iLock)
                        {
                            // Runs after the last task of the batch ends in any state, so a
                            // faulted or canceled batch still lets the next one start.
                            iCurrent = null;
                            ServiceQueue();
                        }
                    });
                }
            }
        }

        public void Dispose()
        {
            lock (iLock)
            {
                Do.Assert(!iDisposed);
                iDisposed = true;

                iCancellationTokenSource.Cancel();
            }
        }

        private sealed class QueueItem
        {
            public QueueItem(IEnumerable<Action> aActions, CancellationToken aCancellationToken)
            {
                Do.Assert(aActions != null && aActions.Count() > 0);

                iCancellationTokenSource = new CancellationTokenSource();
                // The batch is canceled if either its own source or the queue-wide token passed in
                // is canceled.
                var cts = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);

                iTasks = new List<Task>();
                Task prev = null;
                foreach (var a in aActions)
                {
                    // The first action becomes an unstarted Task, and each later one is a
                    // continuation that runs only if the one before ran to completion. For actions
                    // A, B, C: if B throws, B ends Faulted and C ends Canceled.
                    if (prev == null)
                    {
                        prev = new Task(a, cts.Token);
                        iTasks.Add(prev);
                    }
                    else
                    {
                        Do.Assert(prev != null);
                        prev = prev.ContinueWith(t => { a(); }, cts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
                        iTasks.Add(prev);
                    }
                }
            }

            public void Start(Action aCallback)
            {
                Do.Assert(!iDisposed);
                Do.Assert(iTasks.Count() > 0);

                foreach (var task in iTasks)
                {
                    Do.Assert(task.Status != TaskStatus.Running && task.Status != TaskStatus.WaitingToRun && task.Status != TaskStatus.RanToCompletion);
                }

                // Setup the callback
                iTasks.Last().ContinueWith(continuation =>
                {
                    // This continuation has no options, so it runs whether the last task
                    // completed, faulted or was canceled.
                    foreach (var task in iTasks)
                    {
                        Do.Assert(task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled);
                    }

                    aCallback();
                });

                // Only the first task is started by hand; the continuations after it are scheduled
                // by the runtime.
                iTasks.First().Start();
            }

            public IEnumerable<Task> Tasks
            {
                get
                {
                    return iTasks;
                }
            }

            public void Dispose()
            {
                Do.Assert(!iDisposed);
                iDisposed = true;

                iCancellationTokenSource.Cancel();
            }

            private CancellationTokenSource iCancellationTokenSource;
            private List<Task> iTasks;
            private bool iDisposed;
        }

        private bool iDisposed;
        private Queue<QueueItem> iCommandQueue;
        private object iLock;
        private QueueItem iCurrent;
        private Func<ICommand, Action> iHandler;
        private CancellationTokenSource iCancellationTokenSource;
    }
}
