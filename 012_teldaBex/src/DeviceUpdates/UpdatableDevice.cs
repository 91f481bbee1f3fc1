/*
 * Wraps a device for firmware updating and keeps its mode flags, wait handles, proxies and
 * SupportsUpdating watchable in step with the current underlying device. OnDeviceUpdated, an
 * override of the base class hook, refreshes these in order: wait handles, support flag, then
 * proxies. The proxies are also forwarded to the information watcher and to any running worker.
 * UpdateDevice allows one UpdateWorker at a time, runs it on a pool thread and clears it when it
 * ends. BootIntoOtherMode asks the device to reboot into the other mode and waits on the handle
 * that the next device update sets.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using teldaBex.Common;
using teldaBex.DeviceUpdates.Components;
using teldaBex.DeviceUpdates.Model;
using meldaTo;
using lorbeTor.Topology.Updates;
using CyreTro.Os;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    internal class UpdatableDevice : ProductBase, IInternalUpdatableDevice
    {
        /// <summary>
        /// Set when the current device reports main mode; BootIntoOtherMode waits on it after
        /// asking to boot to main.
        /// </summary>
        private readonly ManualResetEventSlim inMainWaitHandle;
        /// <summary>
        /// Set when the current device reports fallback mode; BootIntoOtherMode waits on it after
        /// asking to boot to fallback.
        /// </summary>
        private readonly ManualResetEventSlim inFallbackWaitHandle;

        private readonly UpdateInformationWatcher updateWatcher;
    
        private readonly Watchable<bool> watchableSupportsUpdating;

        /// <summary>
        /// Non-null only while an update runs; checking and assigning it under LockObject allows
        /// one update at a time.
        /// </summary>
        private UpdateWorker updateWorker;

        public UpdatableDevice(IVolkanoDevice device, IWatchableThread thread, ILog log)
            : base(log, thread)
        {
            inMainWaitHandle = new ManualResetEventSlim(false);
            inFallbackWaitHandle = new ManualResetEventSlim(false);

            updateWatcher = new UpdateInformationWatcher(thread, log);
            
            watchableSupportsUpdating = new Watchable<bool>(Thread, nameof(SupportsUpdating), false);

            UpdateUnderlyingDevice(device);
        }

        public bool IsInMain { get; private set; }
        public bool IsInFallback { get; private set; }
        public IWatchable<bool> SupportsUpdating => watchableSupportsUpdating;

        public IWatchable<EUpdateCheckStatus> UpdateCheckStatus => updateWatcher.UpdateCheckStatus;
        public IWatchable<IUpdateInformation> UpdateInformation => updateWatcher.UpdateInformation;
        
        /// <summary>
        /// Returns a cancelled task once disposed and a faulted task if an update is already
        /// running. Otherwise it returns the worker's result, or Timeout when the worker task is
        /// cancelled.
        /// </summary>
        public Task<EUpdateStatus> UpdateDevice()
        {
            var tcs = new TaskCompletionSource<EUpdateStatus>();

            if (!DisposeHandler.WhenNotDisposed(() =>
            {
            }))
            {
                tcs.SetCanceled();
                return tcs.Task;
            }

            lock (LockObject)
            {
                if (updateWorker != null)
                {
                    tcs.SetException(new Exception("Update is already in progress."));
                    return tcs.Task;
                }

                // The worker gets the current proxy at once; later proxy changes reach it through
                // UpdateProxies.
                updateWorker = new UpdateWorker(this, ()=>new Watchdog(UpdateWorker.kDefaultWatchdogTimeout), Log);
                updateWorker.UpdateProxy(ProxyUpdate);

                return Task.Run(() => updateWorker.Update(), CancellationToken)
                    .ContinueWith((t) =>
                    {
                        // The worker is cleared under the lock so a new UpdateDevice can start as
                        // soon as this one finishes. Its watchers are on the watchable thread, so
                        // it is disposed there.
                        lock (LockObject)
                        {
                            Thread.Schedule(updateWorker.Dispose);
                            updateWorker = null;
                        }

                        // A cancelled run maps to Timeout instead of rethrowing.
                        if (!t.IsCanceled)
                        {
                            return t.Result;
                        }
                        else
                        {
                            return EUpdateStatus.Timeout;
                        }
                    }, CancellationToken);
            }
        }

        public IProxyUpdate ProxyUpdate { get; private set; }
        private IProxyVolkano ProxyVolkano { get; set; }


        /// <summary>
        /// Picks the target from IsInMain: main boots to fallback, and anything else boots to main.
        /// Returns whether the target handle was set within waitTimeout, or false when no device is
        /// present.
        /// </summary>
        public Task<bool> BootIntoOtherMode(TimeSpan waitTimeout) => Task.Run(() =>
        {
            Func<bool> action = null;


            lock (LockObject)
            {
                if (DevicePresent)
                {
                    if (IsInMain)
                    {
                        ProxyVolkano.BootToFallback();
                        action = () => inFallbackWaitHandle.Wait(waitTimeout);
                    }
                    else
                    {
                        ProxyVolkano.BootToMain();
                        action = () => inMainWaitHandle.Wait(waitTimeout);
                    }
                }
            }

            // The wait runs after the lock is released, so the lock is not held for up to
            // waitTimeout.
            if (action != null)
            {
                return action();
            }
            else
            {
                Log.With(nameof(UpdatableDevice), nameof(BootIntoOtherMode))
                    .Write("Action ignored as device is null.");
                return false;
            }
        });


        /// <summary>
        /// Needs to be called within a MAL
        /// </summary>
        protected override void OnDeviceUpdated(IVolkanoDevice newDevice)
        {
            UpdateWaitHandles(newDevice);
            UpdateSupportsUpdating(newDevice);
            UpdateProxies(newDevice);
        }

        private void UpdateSupportsUpdating(IVolkanoDevice device)
        {
            // Updating needs both the volkano and update proxies; a missing device gives false.
            var available = device != null;
            var supportsUpdating = available && device.ProxyVolkano != null && device.ProxyUpdate != null;
            watchableSupportsUpdating.Update(supportsUpdating);
        }

        private void UpdateWaitHandles(IVolkanoDevice device)
        {
            // Both handles are cleared first. A device that is neither main nor fallback leaves
            // both unset and keeps the previous IsInMain and IsInFallback values.
            inMainWaitHandle.Reset();
            inFallbackWaitHandle.Reset();

            if (device != null)
            {
                if (device.IsMain)
                {
                    IsInMain = true;
                    IsInFallback = false;
                    inMainWaitHandle.Set();
                }
                else if (device.IsFallback)
                {
                    IsInMain = false;
                    IsInFallback = true;
                    inFallbackWaitHandle.Set();
                }
            }
            else
            {
                IsInMain = false;
                IsInFallback = false;
            }
        }

        /// <summary>
        /// A null device clears both proxies and passes null on, so the watcher and worker drop
        /// their subscriptions.
        /// </summary>
        private void UpdateProxies(IVolkanoDevice device)
        {
            ProxyUpdate = device?.ProxyUpdate;
            ProxyVolkano = device?.ProxyVolkano;

            updateWatcher.UpdateProxy(device?.ProxyUpdate);
            updateWorker?.UpdateProxy(device?.ProxyUpdate);
        }

        /// <summary>
        /// Disposes the watcher, any running worker and the support watchable once, then runs base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!Disposed)
                {
                    updateWatcher?.Dispose();
                    updateWorker?.Dispose();

                    watchableSupportsUpdating.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
