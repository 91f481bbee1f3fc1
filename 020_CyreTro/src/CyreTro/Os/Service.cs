using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of every device service. The service is subscribed to the device while any proxy onto
    /// it is open: the first proxy asked for starts OnSubscribe, every proxy is handed out once it
    /// completes, and closing the last one calls OnUnsubscribe. Proxies are asked for, handed out
    /// and closed on the network thread, which the service stands for as an IWatchableThread; it
    /// also logs as its log.
    /// </summary>
    public abstract class Service : IWatchableThread, meldaTo.ILog, IMockable, IDisposable
    {
        protected readonly meldaTo.ILog log;
        protected readonly DisposeHandler disposeHandler;

        private readonly IInjectorDevice iDevice;
        private readonly List<Task> iTasks;
        private readonly List<IProxy> iProxies;
        private readonly List<CancellationToken> iPending;
        private uint iRefCount;
        private Task iSubscribe;

        protected Service(IInjectorDevice aDevice, meldaTo.ILog aLog)
        {
            iDevice = aDevice;
            log = aLog;
            disposeHandler = new DisposeHandler();
            iTasks = new List<Task>();
            iProxies = new List<IProxy>();
            iPending = new List<CancellationToken>();
        }

        public IInjectorDevice Device
        {
            get { return iDevice; }
        }

        /// <summary>
        /// Makes the proxy handed to a device's caller.
        /// </summary>
        public abstract IProxy OnCreate(IDevice aDevice);

        /// <summary>
        /// Subscribes to the device; the proxies asked for are handed out when the task completes.
        /// Called on the network thread.
        /// </summary>
        protected virtual Task OnSubscribe()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when every proxy asked for during a subscribe has been cancelled, or the service
        /// is disposed, before the subscribe completed.
        /// </summary>
        protected virtual void OnCancelSubscribe()
        {
        }

        /// <summary>
        /// Called when the last proxy closes. It may come after Dispose.
        /// </summary>
        protected virtual void OnUnsubscribe()
        {
        }

        /// <summary>
        /// Runs a mocking command; services that are not mocks support none.
        /// </summary>
        public virtual void Execute(IEnumerable<string> aValue)
        {
            throw new NotSupportedException();
        }

        internal void Create<T>(Action<T> aCallback, IDevice aDevice, CancellationToken aCancellationToken) where T : IProxy
        {
            Assert();
            disposeHandler.WhenNotDisposed(() =>
            {
                if (iRefCount++ == 0)
                {
                    iSubscribe = OnSubscribe();
                }
                iPending.Add(aCancellationToken);
                var registration = aCancellationToken.Register(() => Schedule(CancelIfAllCancelled));
                AddTask(iSubscribe.ContinueWith(t => Schedule(() =>
                {
                    registration.Dispose();
                    iPending.Remove(aCancellationToken);
                    bool ok = t.Status == TaskStatus.RanToCompletion && !aCancellationToken.IsCancellationRequested;
                    if (!ok || !disposeHandler.WhenNotDisposed(() =>
                    {
                        IProxy proxy = OnCreate(aDevice);
                        iProxies.Add(proxy);
                        aCallback((T)proxy);
                    }))
                    {
                        Unsubscribe(null);
                    }
                })));
            });
        }

        private void CancelIfAllCancelled()
        {
            if (iSubscribe != null && !iSubscribe.IsCompleted && iPending.Count > 0 && iPending.All(t => t.IsCancellationRequested))
            {
                OnCancelSubscribe();
            }
        }

        /// <summary>
        /// Called by a proxy as it closes, on the network thread.
        /// </summary>
        internal void Unsubscribe(object aProxy)
        {
            Assert();
            Do.Assert(iRefCount > 0);
            iProxies.Remove(aProxy as IProxy);
            if (--iRefCount == 0)
            {
                iSubscribe = null;
                OnUnsubscribe();
            }
        }

        /// <summary>
        /// Runs the action on the network thread; the task completes once it has run, and Wait
        /// waits for it.
        /// </summary>
        protected Task Start(Action aAction)
        {
            var source = new TaskCompletionSource<bool>();
            Schedule(() =>
            {
                try
                {
                    aAction();
                    source.SetResult(true);
                }
                catch (Exception e)
                {
                    source.SetException(e);
                }
            });
            AddTask(source.Task);
            return source.Task;
        }

        /// <summary>
        /// Counts the task as work in hand until it completes.
        /// </summary>
        protected void AddTask(Task aTask)
        {
            lock (iTasks)
            {
                iTasks.RemoveAll(t => t.IsCompleted);
                iTasks.Add(aTask);
            }
        }

        /// <summary>
        /// Waits for the work in hand; true when there was none. Must not be called on the network
        /// thread, which the work may need.
        /// </summary>
        internal bool Wait()
        {
            Task[] tasks;
            lock (iTasks)
            {
                tasks = iTasks.Where(t => !t.IsCompleted).ToArray();
            }
            if (tasks.Length == 0)
            {
                return true;
            }
            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException)
            {
                // A failed task has still ended.
            }
            return false;
        }

        /// <summary>
        /// Closes the proxies still open, which unsubscribes the service, and cancels a subscribe
        /// in progress. Proxies asked for and not yet handed out are dropped.
        /// </summary>
        public virtual void Dispose()
        {
            Execute(() =>
            {
                disposeHandler.Dispose();
                if (iSubscribe != null && !iSubscribe.IsCompleted)
                {
                    OnCancelSubscribe();
                }
                foreach (IProxy proxy in iProxies.ToArray())
                {
                    proxy.Dispose();
                }
            });
        }

        public void Assert()
        {
            iDevice.Network.Assert();
        }

        public void Schedule(Action aAction)
        {
            iDevice.Network.Schedule(aAction);
        }

        public void Execute(Action aAction)
        {
            iDevice.Network.Execute(aAction);
        }

        public void Write(string aValue)
        {
            log.Write(aValue);
        }

        public meldaTo.ILog With(string tag, object function)
        {
            return log.With(tag, function);
        }

        public meldaTo.ILogPrepender LogPrepender
        {
            get { return log.LogPrepender; }
        }
    }
}
