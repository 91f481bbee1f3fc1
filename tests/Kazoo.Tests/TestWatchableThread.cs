using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using CyreTro.Os.App;

namespace Kazoo.Tests
{
    /// <summary>
    /// A watchable thread for tests: one background thread runs the scheduled actions in order.
    /// Execute from another thread waits for its action and rethrows what it threw; an exception
    /// from a scheduled action is kept and rethrown by the next Execute or by Dispose.
    /// </summary>
    public sealed class TestWatchableThread : IWatchableThread, IDisposable
    {
        private readonly BlockingCollection<Action> iQueue = new BlockingCollection<Action>();
        private readonly Thread iThread;
        private Exception iFault;

        public TestWatchableThread()
        {
            iThread = new Thread(Run) { IsBackground = true, Name = "TestWatchableThread" };
            iThread.Start();
        }

        public void Assert()
        {
            if (Thread.CurrentThread != iThread)
            {
                throw new InvalidOperationException("Operation executed off the watchable thread");
            }
        }

        /// <summary>
        /// Once disposed, scheduled actions are dropped.
        /// </summary>
        public void Schedule(Action aAction)
        {
            try
            {
                iQueue.Add(aAction);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void Execute(Action aAction)
        {
            if (Thread.CurrentThread == iThread)
            {
                aAction();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                Schedule(() =>
                {
                    try { aAction(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            ThrowFault();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Returns once every action scheduled before the call has run.
        /// </summary>
        public void Wait()
        {
            Execute(() => { });
        }

        public void Dispose()
        {
            iQueue.CompleteAdding();
            iThread.Join();
            ThrowFault();
        }

        private void ThrowFault()
        {
            Exception fault = Interlocked.Exchange(ref iFault, null);
            if (fault != null)
            {
                ExceptionDispatchInfo.Capture(fault).Throw();
            }
        }

        private void Run()
        {
            foreach (Action action in iQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Interlocked.CompareExchange(ref iFault, e, null);
                }
            }
        }
    }
}
