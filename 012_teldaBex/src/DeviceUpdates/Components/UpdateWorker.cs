/*
 * Runs one update or recovery against a device's update proxy and waits for its outcome. Start
 * creates a fresh watchdog, waits for a proxy through ProxyWatcher, and invokes apply or recover.
 * The v2 form returns a job id and the v1 form does not. Start then passes the job id to an
 * UpdateProgressWatcher and blocks until it reports. If the proxy returns the boot-into-alternate
 * error code, the device is booted into its other mode and the invocation is retried once.
 * Disposing the worker cancels a waiting Start, which then throws OperationCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using lorbeTor.Topology.Updates;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceUpdates.Components
{
    internal class UpdateWorker : IDisposable
    {
        // These error codes are not part of the service definitions
        // (DManufacturer.UpdaterProxy.h).
        internal const uint kProxyErrorCodeRequiresBootIntoAlternate = 803u;
        internal const uint kProxyErrorCodeTemporarilyUnavailable = 804u;
        /// <summary>
        /// Job id meaning no v2 job. v1 invocations and every failed invocation carry it, and it
        /// steers UpdateProgressWatcher to the v1 status path.
        /// </summary>
        internal const int kNoJobId = -1;

        /// <summary>
        /// Passed to BootIntoOtherMode as its timeout: three minutes.
        /// </summary>
        public static TimeSpan kDefaultWatchdogTimeout = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Wraps a single wait for the update proxy. The wait ends when the watchdog elapses, when
        /// this wrapper is disposed, or when the worker's token is cancelled.
        /// </summary>
        class ProxyWatcher : IDisposable
        {
            readonly CancellationTokenSource cancellationTokenSource;
            readonly IProxyUpdateWatcher proxyUpdateWatcher;
            readonly IWatchdog watchdog;
            readonly CancellationToken awaitToken;

            public ProxyWatcher(IWatchdog watchdog, IProxyUpdateWatcher proxyUpdateWatcher,
                                CancellationToken cancellationToken)
            {
                this.watchdog = watchdog;
                this.proxyUpdateWatcher = proxyUpdateWatcher;
                cancellationTokenSource = new CancellationTokenSource();
                this.watchdog.Elapsed += ProxyTimedOut;

                // The linked token can die if the CancellationTokenSource is disposed
                // so hyrdate a new one in case one or the other by itself. You can't 
                // check for if the token source is disposed if you don't keep it :(
                awaitToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token, cancellationToken).Token;
            }

            /// <summary>
            /// A watchdog timeout cancels only this proxy wait, not the worker's own source.
            /// </summary>
            void ProxyTimedOut(object sender, EventArgs args)
            {
                cancellationTokenSource.Cancel();
            }

            public async Task<IProxyUpdate> WaitForProxy()
            {
                return await proxyUpdateWatcher.WaitForProxy(awaitToken);
            }

            /// <summary>
            /// Cancelling before disposing ends any wait still pending on the linked token.
            /// Removing the handler stops a later watchdog elapse from cancelling the disposed
            /// source.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    watchdog.Elapsed -= ProxyTimedOut;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        
        readonly ILog log;
        readonly object lockObj;
        readonly Func<IWatchdog> watchdogFactory;
        readonly IInternalUpdatableDevice device;
        /// <summary>
        /// Shared by every Start call. UpdateProxy feeds it new proxies, and it is disposed with
        /// the worker.
        /// </summary>
        readonly ProxyUpdateWatcher proxyUpdateWatcher;
        /// <summary>
        /// Cancelled only in Dispose. Start waits on its token and rethrows the cancellation.
        /// </summary>
        readonly CancellationTokenSource cancellationTokenSource;

        bool disposed;

        public UpdateWorker(IInternalUpdatableDevice device,
                            Func<IWatchdog> watchdogFactory, ILog log)
        {
            this.log = log;
            this.device = device;
            this.watchdogFactory = watchdogFactory;
            lockObj = new object();
            proxyUpdateWatcher = new ProxyUpdateWatcher(device);
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Update applies rather than recovers, and being already on the latest software counts as
        /// success.
        /// </summary>
        public Task<EUpdateStatus> Update()
        {
            return Start(false, true);
        }

        /// <summary>
        /// Recover invokes the recover action and does not treat being on the latest software as
        /// success.
        /// </summary>
        public Task<EUpdateStatus> Recover()
        {
            return Start(true, false);
        }

        public void UpdateProxy(IProxyUpdate proxyUpdate)
        {
            proxyUpdateWatcher.UpdateProxy(proxyUpdate);
        }

        async Task<EUpdateStatus> Start(bool recover, bool succeedIfOnLatest)
        {
            // Stays Timeout unless the progress callback writes a result first.
            EUpdateStatus result = EUpdateStatus.Timeout;
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            ManualResetEventSlim waitHandleResult = new ManualResetEventSlim(false);
            // Each call gets its own watchdog. It drives both the proxy-wait timeout and the
            // progress Timeout, and finally stops and disposes it.
            IWatchdog watchdog = watchdogFactory();

            UpdateProgressWatcher progressWatcher = null;
            ProxyWatcher proxyWatcher = new ProxyWatcher(watchdog, proxyUpdateWatcher, cancellationToken);

            watchdog.Start();

            try
            {
                // failure in here signifies an early bail-out; no proxy available, failed to boot. a result of null means we
                // are completely unable to query against the device.
                var invocationStatus = await InvokeProxyActionWithReboot(recover, proxyWatcher, true);
                // Any status other than Success (Timeout, Failure, TemporarilyUnavailable) is
                // returned unchanged; the finally block still runs.
                if (invocationStatus.Item1 != EUpdateStatus.Success)
                {
                    return invocationStatus.Item1;
                }

                // If the job is already finished, the callback runs inside this constructor and
                // sets the handle, so the Wait below returns at once.
                progressWatcher = new UpdateProgressWatcher(watchdog, succeedIfOnLatest, proxyUpdateWatcher, r =>
                {
                    result = r;
                    log.With("UpdateWorker", "ProgressWatcherCallback").Write($"UpdateWorker: Update progress result: {r}");
                    waitHandleResult.Set();
                }, invocationStatus.Item2, log);

                try
                {
                    // Blocks the running thread until the progress watcher reports, including its
                    // watchdog Timeout, or Dispose cancels the worker token.
                    waitHandleResult.Wait(cancellationToken);                
                }
                catch (OperationCanceledException)
                {
                    // ignore, will throw below
                }                

                // Cancellation reaches the caller as OperationCanceledException instead of the
                // Timeout default.
                if (cancellationToken.IsCancellationRequested)
                {
                    log.With("UpdateWorker", "Working").Write($"Cancelled on dispose.");
                    cancellationToken.ThrowIfCancellationRequested();                
                }

                return result;
            }
            finally
            {
                // The progress watcher is disposed first to detach its handlers before the wait
                // handle that its callback sets is disposed.
                progressWatcher?.Dispose();
                proxyWatcher.Dispose();
                waitHandleResult.Dispose();
                watchdog.Stop();
                ((IDisposable)watchdog).Dispose();
            }
        }

        /// <summary>
        /// Returns the status and the job id. Example: the first call throws ProxyError 803 with
        /// allowReboot true. The device boots into its other mode, waits DelayAfterReboot, then
        /// calls again with allowReboot false. A second 803 then falls to the generic Failure
        /// branch instead of rebooting again.
        /// </summary>
        async Task<Tuple<EUpdateStatus, int>> InvokeProxyActionWithReboot(bool recover, ProxyWatcher proxyWatcher, bool allowReboot)
        {
            try
            {                                
                var result = await DoInvokeProxyAction(recover, proxyWatcher);

                // UpdateProgressWatcher requires a non-null proxy, which means there is no proxy present and we're unable to query for events
                // manually handle this case.
                if (!result.Item1)
                {
                    log.With("UpdateWorker", "InvokeProxyActionWithReboot").Write($"Failed to obtain proxy");
                    return new Tuple<EUpdateStatus, int>(EUpdateStatus.Timeout, UpdateWorker.kNoJobId);
                }                

                return new Tuple<EUpdateStatus, int>(EUpdateStatus.Success, result.Item2);
            }
            catch (ProxyError proxyError)
            {
                // If we get a 803, we must be in the opposite image. Reboot into the opposite image and try to invoke again.
                if (allowReboot && proxyError.Code == UpdateWorker.kProxyErrorCodeRequiresBootIntoAlternate)
                {
                    // The target is the opposite of the current mode: a device in main boots into
                    // Fallback, otherwise into Main.
                    string bootMode = device.IsInMain ? "Fallback" : "Main";
                    log.With("UpdateWorker", "InvokeProxyActionWithReboot").Write("Attempting to boot into " + bootMode + " ...");

                    // A failed boot returns Failure with no retry.
                    bool rebootSuccess = await device.BootIntoOtherMode(kDefaultWatchdogTimeout);
                    if (rebootSuccess)
                    {
                        await DelayAfterReboot();

                        return await InvokeProxyActionWithReboot(recover, proxyWatcher, false);
                    }

                    log.With("UpdateWorker", "InvokeProxyActionWithReboot").Write("Failed to boot device into " + bootMode + "!");
                    return new Tuple<EUpdateStatus, int>(EUpdateStatus.Failure, UpdateWorker.kNoJobId);
                }
                
                // This code is checked whether or not a reboot is still allowed.
                if (proxyError.Code == UpdateWorker.kProxyErrorCodeTemporarilyUnavailable)
                {
                    log.With("UpdateWorker", "InvokeProxyActionWithReboot").Write("Action temporarily unavailable");
                    return new Tuple<EUpdateStatus, int>(EUpdateStatus.TemporarilyUnavailable, UpdateWorker.kNoJobId);
                }

                log.With("UpdateWorker", "InvokeProxyActionWithReboot").Write("Proxy error caught invoking update task", proxyError);
                return new Tuple<EUpdateStatus, int>(EUpdateStatus.Failure, UpdateWorker.kNoJobId);
            }
            catch (Exception e)
            {
                log.With("UpdateWorker", "InvokeProxyActionWithReboot").Write("Exception caught invoking update task.", e);
                return new Tuple<EUpdateStatus, int>(EUpdateStatus.Failure, UpdateWorker.kNoJobId);
            }
        }

        /// <summary>
        /// Bridges the proxy wait and the apply or recover call into one task. It yields (true, job
        /// id) on a successful invocation, (false, kNoJobId) when no proxy is obtained, or the
        /// invocation's exception. GetBaseException unwraps the AggregateException so the caller's
        /// ProxyError catch can match the proxy's own error.
        /// </summary>
        private Task<Tuple<bool, int>> DoInvokeProxyAction(bool recover, ProxyWatcher proxyWatcher)
        {
            TaskCompletionSource<Tuple<bool, int>> tcs = new TaskCompletionSource<Tuple<bool, int>>();

            proxyWatcher.WaitForProxy().ContinueWith(t =>
            {
                // A faulted wait completes tcs with its base exception; a cancelled wait counts
                // as no proxy obtained.
                if (t.IsFaulted)
                {
                    tcs.SetException(t.Exception.GetBaseException());
                    return;
                }

                if (t.IsCanceled)
                {
                    tcs.SetResult(new Tuple<bool, int>(false, UpdateWorker.kNoJobId));
                    return;
                }

                IProxyUpdate proxyUpdate = t.Result;
                if (proxyUpdate == null)
                {
                    tcs.SetResult(new Tuple<bool, int>(false, UpdateWorker.kNoJobId));
                    return;
                }

                // The v2 call yields a uint job id, cast to int for UpdateProgressWatcher. The v1
                // call yields none and reports -1, the same value as kNoJobId.
                if (proxyUpdate.SupportsV2)
                {
                    Task<uint> task = null;
                    if (recover)
                    {
                        task = proxyUpdate.Recover2();
                    }
                    else
                    {
                        task = proxyUpdate.Apply2();
                    }
    
                    // The proxy will throw an exception if applying fails. Inspect that result and complete async user
                    // callbacks as needed.
                    task.ContinueWith(wt =>
                    {
                        if (wt.IsFaulted)
                        {
                            tcs.SetException(wt.Exception.GetBaseException());
                            return;
                        }

                        tcs.SetResult(new Tuple<bool, int>(true, (int)wt.Result));
                    });
                }
                else
                {
                    Task task = null;
                    if (recover)
                    {
                        task = proxyUpdate.Recover();
                    }
                    else
                    {
                        task = proxyUpdate.Apply();
                    }
    
                    // The proxy will throw an exception if applying fails. Inspect that result and complete async user
                    // callbacks as needed.
                    task.ContinueWith(wt =>
                    {
                        if (wt.IsFaulted)
                        {
                            tcs.SetException(wt.Exception.GetBaseException());
                            return;
                        }

                        tcs.SetResult(new Tuple<bool, int>(true, -1));
                    });
                }                
            });

            return tcs.Task;
        }

        /// <summary>
        /// Waits five seconds after a successful reboot before retrying. It is virtual, so a
        /// subclass can shorten or remove the wait.
        /// </summary>
        protected virtual async Task DelayAfterReboot()
        {
            await Task.Delay(5000);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The lock and flag make repeat calls do nothing. Cancelling first wakes a Start blocked
        /// in Wait so it throws instead of waiting on.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (lockObj)
            {
                if (disposing)
                {
                    if (!disposed)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        proxyUpdateWatcher.Dispose();
                        disposed = true;
                    }
                }
            }
        }
    }
}
