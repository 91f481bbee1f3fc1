/*
 * Tracks updatable devices reported by a device watcher, mirrors each one into the store, starts
 * firmware updates on request and raises notifications about them. Once scheduled on the watchable
 * thread, the manager registers itself as a watcher of the device collection. Each added device
 * gets an UpdatableDeviceStatusWatcher that dispatches its add, availability, product information
 * and update-check changes as store actions, and removing the device disposes that watcher, which
 * dispatches the remove. UpdateDevice marks a device as updating and dispatches Updating; when the
 * device's update task ends, it schedules the final status and a result notification back onto the
 * thread. A timer armed for 30 seconds after construction shows an interactive notification if any
 * device has an update available.
 */
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Notifications;
using Core.Common.Support.Store;
using teldaBex.DeviceUpdates;
using teldaBex.DeviceUpdates.Components;
using teldaBex.DeviceUpdates.Model;
using CyreTro.Os.App;
using Redux;
using meldaTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Common.Configuration.DeviceUpdates
{
    public class DeviceUpdateManager : IDeviceUpdateManager, IUnorderedWatcher<IUpdatableDevice>
    {
        public const string kFirmwareVersionWithExaktUpdateCapability = "99.99999.1";

        private readonly ILog log;
        private readonly IStore store;
        private readonly IWatchableThread thread;
        /// <summary>
        /// MAC addresses with an update in progress. An entry is added in UpdateDevice and removed
        /// only in the scheduled completion step, so a second request for the same device throws
        /// until then.
        /// </summary>
        private readonly HashSet<string> updatingDevices;
        private readonly IUpdatableDeviceWatcher updatableDeviceWatcher;
        /// <summary>
        /// Keyed by MAC address. UnorderedAdd and UnorderedRemove keep this in step with
        /// deviceWatcherLookup, and Dispose clears both.
        /// </summary>
        private readonly Dictionary<string, IUpdatableDevice> deviceLookup;
        private readonly Dictionary<string, UpdatableDeviceStatusWatcher> deviceWatcherLookup;
        private readonly ILocalisedTextProvider textProvider;
        private readonly INotificationManager notificationManager;
        private readonly SafeTimer safeTimer;
        /// <summary>
        /// Invoked when the update notification is clicked; may be null, which the null-conditional
        /// call at the click handler tolerates.
        /// </summary>
        private Action navigateToUpdateView;

        /// <summary>
        /// Checked by work scheduled on the thread, so registration and the timer check that have
        /// not run yet do nothing after disposal.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// True only once the scheduled registration has actually run; Dispose removes the watcher
        /// only in that case.
        /// </summary>
        private bool isWatching;

        public DeviceUpdateManager(
            IUpdatableDeviceWatcher updatableDeviceWatcher,
            IWatchableThread thread,
            ILog log,
            IStore store,
            ILocalisedTextProvider textProvider,
            INotificationManager notificationManager,
            Action navigateToUpdateView)
        {
            this.log = log;
            this.store = store;
            this.thread = thread;
            this.updatableDeviceWatcher = updatableDeviceWatcher;
            this.textProvider = textProvider;
            this.notificationManager = notificationManager;
            this.updatingDevices = new HashSet<string>();
            this.deviceLookup = new Dictionary<string, IUpdatableDevice>();
            this.deviceWatcherLookup = new Dictionary<string, UpdatableDeviceStatusWatcher>();
            this.navigateToUpdateView = navigateToUpdateView;

            // The callback only schedules the real check onto the watchable thread, so the timer's
            // own thread touches no manager state.
            this.safeTimer = new SafeTimer(() => ShowUpdateNotificationIfRequired());
            this.safeTimer.FireIn(TimeSpan.FromSeconds(30));

            // Registration is deferred onto the thread; if Dispose runs first, the disposed check
            // skips it and isWatching stays false, so Dispose does not try to remove a watcher
            // that was never added.
            thread.Schedule(() =>
            {
                if (!this.disposed)
                {
                    this.updatableDeviceWatcher.Devices.AddWatcher(this);
                    this.isWatching = true;
                }
            });
        }

        /// <summary>
        /// The collection's open, close and initialised notifications need no handling here; only
        /// add and remove change state.
        /// </summary>
        public void UnorderedClose() { }

        public void UnorderedInitialised() { }

        public void UnorderedOpen() { }

        public void UnorderedAdd(IUpdatableDevice item)
        {
            // The MAC address keys both lookups and every store action, so a second add with the
            // same address makes Dictionary.Add throw.
            string key = item.MacAddress;
            var watcher = new UpdatableDeviceStatusWatcher(item, this.store);
            this.deviceLookup.Add(key, item);
            this.deviceWatcherLookup.Add(key, watcher);
        }

        public void UnorderedRemove(IUpdatableDevice item)
        {
            string key = item.MacAddress;
            // Indexing rather than TryGetValue means removing an unknown device throws
            // KeyNotFoundException before anything changes; disposing the watcher last is what
            // dispatches UpdatableDeviceRemove.
            var watcher = this.deviceWatcherLookup[key];
            this.deviceLookup.Remove(key);
            this.deviceWatcherLookup.Remove(key);
            watcher.Dispose();
        }

        /// <summary>
        /// Starts an update for one known device; DeviceUpdateMiddleware calls this and logs the
        /// exceptions thrown here for an unknown or already-updating MAC.
        /// </summary>
        public void UpdateDevice(string macAddress)
        {
            if (!this.deviceLookup.ContainsKey(macAddress))
            {
                throw new Exception("Can't update device as it's not present?");
            }

            if (this.updatingDevices.Contains(macAddress))
            {
                throw new Exception("Device is already updating!");
            }

            // Marking the device before starting the task keeps a second call from starting a
            // parallel update, and the store shows Updating at once.
            this.updatingDevices.Add(macAddress);
            this.store.Dispatch(new UpdatableDeviceSetUpdateWorkerStatus(macAddress, EUpdateWorkerStatus.Updating));

            IUpdatableDevice device = this.deviceLookup[macAddress];
            // The continuation runs for every outcome of the task, whether faulted, cancelled or
            // completed.
            device.UpdateDevice().ContinueWith(t =>
            {
                // The failure notification is the default and only a Success result replaces it,
                // so Failure, Timeout, a fault or a cancellation all show the failed message.
                var notificationBuilder  = new NotificationBuilder(
                    this,
                    string.Format(this.textProvider.Text("DeviceUpdateFailed", "Failed to update {0}"), device.ProductId),
                    () => this.store,
                    ENotificationPriority.Error,
                    ENotificationOptions.None);

                // Stays Failed unless the task completed with Success or Timeout; for example, a
                // cancelled task has status Canceled, skips the switch and ends as Failed.
                EUpdateWorkerStatus finalStatus = EUpdateWorkerStatus.Failed;
                if (t.IsFaulted)
                {
                    // GetBaseException unwraps the AggregateException, so the log carries the
                    // device's own exception.
                    this.log.With("DeviceUpdateManager", "UpdateDevice").Write($"Update for device {macAddress} has failed.", t.Exception.GetBaseException());
                }
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    switch (t.Result)
                    {
                        case EUpdateStatus.Success:
                            notificationBuilder  = new NotificationBuilder(
                                this,
                                string.Format(this.textProvider.Text("DeviceUpdateSuccess", "Updated {0}"), device.ProductId),
                                () => this.store,
                                ENotificationPriority.Info,
                                ENotificationOptions.None);
                            finalStatus = EUpdateWorkerStatus.Success;
                            break;
                        // do nothing and let it cause a notification because it failed
                        case EUpdateStatus.Failure:
                            finalStatus = EUpdateWorkerStatus.Failed;
                            break;
                        case EUpdateStatus.Timeout:
                            finalStatus = EUpdateWorkerStatus.Timeout;
                            break;
                    }
                }

                // Completion work is scheduled onto the watchable thread like the manager's other
                // scheduled work. Removing the MAC here is what lets the device be updated again,
                // and the reducer drops the final status if the device was removed meanwhile.
                this.thread.Schedule(() =>
                {
                    this.updatingDevices.Remove(macAddress);
                    this.store.Dispatch(new UpdatableDeviceSetUpdateWorkerStatus(macAddress, finalStatus));
                    this.notificationManager.ShowNotification(notificationBuilder.Build());
                });
            });
        }

        /// <summary>
        /// Runs from the timer; the check itself happens on the watchable thread and is skipped
        /// after disposal.
        /// </summary>
        private void ShowUpdateNotificationIfRequired()
        {
            this.thread.Schedule(() =>
            {
                if (!this.disposed)
                {
                    // Reads the watcher's live collection, not deviceLookup, and counts a device
                    // only if it both supports updating and reports UpdateAvailable.
                    var anyUpdateAvailable = this.updatableDeviceWatcher.Devices.Values.Any(d =>
                        d.SupportsUpdating.Value && d.UpdateCheckStatus.Value == EUpdateCheckStatus.UpdateAvailable);

                    if (anyUpdateAvailable)
                    {
                        var builder = new NotificationBuilder(
                            this,
                            this.textProvider.Text("DeviceUpdateNotification", "Click to update your systems"),
                            ENotificationDuration.Long,
                            () => this.store,
                            ENotificationPriority.Info,
                            ENotificationOptions.Interactable | ENotificationOptions.ManualDismiss);

                        // Clicking navigates to the update view; the null-conditional call makes a
                        // null navigation action a no-op.
                        builder.SetInteractionAction(_ => this.navigateToUpdateView?.Invoke());
                        builder.SetIcon(ENotificationIcon.Update);

                        var notification = builder.Build();

                        this.notificationManager.ShowNotification(notification);
                    }
                }
            });
        }

        // Dispose pattern.

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set first so that the registration and timer check still queued on the thread
                // see it and do nothing.
                this.disposed = true;

                // Remove our watcher from the collection.
                if (this.isWatching)
                {
                    this.thread.Execute(() =>
                    {
                        this.updatableDeviceWatcher.Devices.RemoveWatcher(this);
                    });
                }

                // The manager disposes the device watcher it was given, so the caller must not use
                // that watcher afterwards.
                this.updatableDeviceWatcher.Dispose();
                this.deviceLookup.Clear();

                this.safeTimer.Dispose();

                // Disposing each status watcher dispatches UpdatableDeviceRemove for its device,
                // so the store's device entries are removed as the manager shuts down.
                foreach (UpdatableDeviceStatusWatcher w in this.deviceWatcherLookup.Values)
                {
                    w.Dispose();
                }
                this.deviceWatcherLookup.Clear();
            }
        }
    }

    /// <summary>
    /// Mirrors one device into the store for as long as it exists. The constructor dispatches the
    /// add and starts watchers on supports-updating, availability and product information; Dispose
    /// stops them and dispatches the remove. Change callbacks go through the base class Dispatch.
    /// </summary>
    internal class UpdatableDeviceStatusWatcher : AsyncDispatchWatcher
    {
        private readonly IUpdatableDevice device;
        private readonly IDisposable deviceWatcher;
        private readonly IDisposable availabilityWatcher;
        private readonly IDisposable productInformationWatcher;
        /// <summary>
        /// Not readonly, because these two are replaced each time supports-updating changes.
        /// </summary>
        private IDisposable statusWatcher;
        private IDisposable updateInfoWatcher;

        public UpdatableDeviceStatusWatcher(IUpdatableDevice device, IStore store)
            : base(store)
        {
            this.device = device;
            // Dispatched at once, outside the cancellable queue, so the add is not dropped and
            // precedes every later action for this device.
            this.store.Dispatch(new UpdatableDeviceAdd(device.MacAddress));
            this.deviceWatcher = this.CreateDeviceWatcher();
            this.availabilityWatcher = this.CreateAvailabilityWatcher();
            this.productInformationWatcher = this.CreateProductInformationWatcher();
        }

        private IDisposable CreateProductInformationWatcher()
        {
            // Each product information change dispatches the full set of fields, together with the
            // device's MAC and product id.
            return this.device.ProductInformation.CreateWatcher(newInfo =>
                this.Dispatch(new UpdatableDeviceSetProductInformation(
                    this.device.MacAddress,
                    this.device.ProductId,
                    newInfo.Udn,
                    newInfo.Room,
                    newInfo.Name,
                    newInfo.Model,
                    newInfo.ProductImage,
                    newInfo.SoftwareVersion)));
        }

        private IDisposable CreateDeviceWatcher()
        {
            // Each change dispatches the flag, tears down the previous check-status and
            // update-info watchers, and creates new ones only when updating is supported. For
            // example, true, false, true leaves one pair of watchers, while a final false leaves
            // none.
            return this.device.SupportsUpdating.CreateWatcher((supportsUpdating) =>
            {
                this.Dispatch(new UpdatableDeviceSetSupportsUpdate(this.device.MacAddress, supportsUpdating));

                this.DisposeExistingWatchers();

                if (supportsUpdating)
                {
                    this.statusWatcher = this.device.UpdateCheckStatus.CreateWatcher(newStatus =>
                        this.Dispatch(new UpdatableDeviceSetUpdateCheckStatus(this.device.MacAddress, newStatus)));
                    this.updateInfoWatcher = this.device.UpdateInformation.CreateWatcher(newInfo =>
                        this.Dispatch(new UpdatableDeviceSetNewUpdateInformation(
                            this.device.MacAddress,
                            newInfo.NewFirmwareVersion,
                            newInfo.ReleaseDate,
                            newInfo.ExaktUpdates.Select(x => new Store.ExaktUpdate
                            {
                                DeviceId = x.DeviceId,
                                Description = x.Description,
                            }))));
                }
            });
        }

        private IDisposable CreateAvailabilityWatcher()
        {
            return this.device.IsDeviceAvailable.CreateWatcher(isAvailable => 
                this.Dispatch(new UpdatableDeviceSetAvailablity(this.device.MacAddress, isAvailable)));
        }

        /// <summary>
        /// Nulling the fields after disposing makes a repeated call do nothing.
        /// </summary>
        private void DisposeExistingWatchers()
        {
            this.statusWatcher?.Dispose();
            this.statusWatcher = null;
            this.updateInfoWatcher?.Dispose();
            this.updateInfoWatcher = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The device watchers are stopped first and the remove is dispatched afterwards;
                // like the add in the constructor, the remove does not go through the cancellable
                // Dispatch.
                this.productInformationWatcher.Dispose();
                this.DisposeExistingWatchers();
                this.deviceWatcher.Dispose();
                this.availabilityWatcher.Dispose();
                this.DispatchWithoutCancellation(new UpdatableDeviceRemove(this.device.MacAddress));
            }

            base.Dispose(disposing);
        }
    }
}
