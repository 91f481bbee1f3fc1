/*
 * Tracks the update proxy currently attached to a device and copies its executor, software and,
 * for V2 proxies, job status into fields guarded by one lock. UpdateProxy swaps the proxy under
 * that lock. It disposes the previous status watchers, sets the version, creates new watchers
 * whose callbacks store each status and raise EventChanged, and sets or resets the wait handle.
 * WaitForProxy blocks a pool thread on that handle until a proxy is present or the token is
 * cancelled. The constructor calls UpdateProxy(null), so a new instance starts at version 0 with
 * null statuses and an unset handle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using lorbeTor.Topology.Updates;

namespace teldaBex.DeviceUpdates.Components
{
    /// <summary>
    /// Class to correctly write the update proxy when a volkano device is attached or removed from a device
    /// </summary>
    internal class ProxyUpdateWatcher : IProxyUpdateWatcher
    {
        /// <summary>
        /// Guards the proxy, version and status fields; the status callbacks also take it before
        /// storing a new value.
        /// </summary>
        private readonly object lockObj;
        private readonly IInternalUpdatableDevice device;
        /// <summary>
        /// Set while a proxy is present and reset when it is cleared; WaitForProxy blocks on it.
        /// </summary>
        private readonly ManualResetEventSlim waitForProxy;
        private readonly CancellationTokenSource cancellationTokenSource;
        private bool disposed;
        /// <summary>
        /// 0 with no proxy, 2 when the proxy supports V2, otherwise 1.
        /// </summary>
        private int proxyVersion;
        /// <summary>
        /// Only written by the job watcher, which is created only for proxies that support V2.
        /// </summary>
        private IJobStatus jobStatus;
        private IProxyUpdate proxyUpdate;
        private IExecutorStatus executorStatus;
        private ISoftwareStatus softwareStatus;
        /// <summary>
        /// Subscriptions on the current proxy; they are disposed and nulled each time the proxy
        /// changes.
        /// </summary>
        private IDisposable jobStatusWatcher;
        private IDisposable executorStatusWatcher;
        private IDisposable softwareStatusWatcher;

        public ProxyUpdateWatcher(IInternalUpdatableDevice device)
        {
            this.device = device;
            proxyVersion = 0;
            lockObj = new object();
            waitForProxy = new ManualResetEventSlim(false);
            cancellationTokenSource = new CancellationTokenSource();
            UpdateProxy(null);
        }

        public event EventHandler<EventArgs> EventChanged;

        public int ProxyVersion
        {
            get
            {
                lock (lockObj)
                {
                    return proxyVersion;
                }
            }
        }

        public IExecutorStatus ExecutorStatus
        {
            get
            {
                lock (lockObj)
                {
                    return executorStatus;
                }
            }
        }

        public ISoftwareStatus SoftwareStatus
        {
            get
            {
                lock (lockObj)
                {
                    return softwareStatus;
                }
            }
        }

        public IJobStatus JobStatus
        {
            get
            {
                lock (lockObj)
                {
                    return jobStatus;
                }
            }
        }

        /// <summary>
        /// Runs the wait on a pool thread. It returns null when the token is cancelled, either
        /// during the wait or just after it. If the handle was set but the proxy has been cleared
        /// since, it calls itself and waits for the next proxy.
        /// </summary>
        public async Task<IProxyUpdate> WaitForProxy(CancellationToken token)
        {
            return await Task.Run(async () =>
            {
                // higher level code uses the cancellation token to track timeouts
                try
                {
                    // Throws OperationCanceledException once the token is cancelled, and that maps
                    // to a null result.
                    waitForProxy.Wait(token);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }

                lock (lockObj)
                {
                    // if the wait handle has ended because the cancellation token has finished don't bother trying to get
                    // the update watcher proxy, just return null
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }

                    // if there is a valid proxy then return it
                    if(proxyUpdate != null)
                    {
                        return proxyUpdate;
                    }
                }

                // it is theoratically possible that after we return a valid proxyUpdate,
                // it is the wrong value by the time it gets to ultimate observer. 
                // So we may legitametly have to wait more
                return await WaitForProxy(token);
            });
        }

        /// <summary>
        /// Pass the new proxy, or null when it goes away. Each call raises EventChanged once after
        /// the lock is released, on top of the events that status callbacks raise.
        /// </summary>
        public void UpdateProxy(IProxyUpdate proxyUpdate)
        {
            lock (lockObj)
            {
                // watchers are disposed on locking object to ensure consitency
                DisposeExistingProxyWatchers();

                this.proxyUpdate = proxyUpdate;
                
                if(this.proxyUpdate == null)
                {
                    // no proxy so no version number
                    proxyVersion = 0;
                }
                else
                {
                    // read version from the proxy
                    proxyVersion = this.proxyUpdate.SupportsV2 ? 2 : 1;
                }

                if (this.proxyUpdate != null)
                {
                    // create new watchers
                    executorStatusWatcher = this.proxyUpdate.ExecutorStatus.CreateWatcher(
                        (exState =>
                        {
                            // Callbacks store the status under the same lock, then raise
                            // EventChanged after releasing it, so handlers run without holding the
                            // lock.
                            lock (lockObj)
                            {
                                executorStatus = exState;
                            }
                            EventChanged?.Invoke(this, EventArgs.Empty);
                        }));

                    softwareStatusWatcher = this.proxyUpdate.SoftwareStatus.CreateWatcher(
                        (ssState =>
                        {
                            lock (lockObj)
                            {
                                softwareStatus = ssState;
                            }
                            EventChanged?.Invoke(this, EventArgs.Empty);
                        }));

                    if (this.proxyUpdate.SupportsV2)
                    {
                        jobStatusWatcher = this.proxyUpdate.JobStatus.CreateWatcher(
                            (jState =>
                            {
                                lock (lockObj)
                                {
                                    jobStatus = jState;
                                }
                                EventChanged?.Invoke(this, EventArgs.Empty);
                            }));
                    }
                }
                else
                {
                    // With no proxy the cached statuses are cleared, so readers do not see values
                    // from a removed proxy.
                    jobStatus = null;
                    executorStatus = null;
                    softwareStatus = null;
                }

                if (this.proxyUpdate != null)
                {
                    // Releases any callers blocked in WaitForProxy.
                    waitForProxy.Set();
                }
                else
                {                   
                    // Later WaitForProxy calls block until a new proxy arrives.
                    waitForProxy.Reset();
                }
            }

            // Raised outside the lock so that handlers do not run while it is held.
            EventChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only called while lockObj is held; watchers that were never created are skipped by the
        /// null checks.
        /// </summary>
        private void DisposeExistingProxyWatchers()
        {
            executorStatusWatcher?.Dispose();
            executorStatusWatcher = null;

            softwareStatusWatcher?.Dispose();
            softwareStatusWatcher = null;

            jobStatusWatcher?.Dispose();
            jobStatusWatcher = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the token source is cancelled and
        /// disposed only on the Dispose() path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (lockObj)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                    }

                    DisposeExistingProxyWatchers();

                    waitForProxy.Dispose();

                    disposed = true;
                }
            }
        }
    }
}
