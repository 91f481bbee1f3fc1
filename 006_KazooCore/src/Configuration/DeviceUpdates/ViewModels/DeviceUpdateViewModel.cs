/*
 * Drives a settings tab that lists devices with firmware updates and offers one "update all"
 * command. Two store subscriptions feed it: one projects the device update slice into
 * UpdateViewModel, which rebuilds the flags, the tab state and the per-device view models on the
 * watchable thread; the other counts devices in the Updating status and feeds the command text and
 * its can-execute check. Changes to the device list, whether from a rebuild or from a child's
 * callback, are signalled through moderatorDeviceListChanged, which raises DeviceList on the same
 * thread. UpdateAllDevices dispatches a single UpdatableDevicePerformUpdate action with the MAC
 * keys of the listed devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.Common.Configuration.DeviceUpdates.Store;
using Kazoo.Core.Models;
using Kazoo.Core.Redux;
using Kazoo.Core.ViewModels.Types;
using teldaBex.DeviceUpdates;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyreTro.Os.App;
using meldaTo;

namespace Kazoo.Core.Configuration.DeviceUpdates.ViewModels
{
    public class DeviceUpdateViewModel : NavigableViewModel<TabbedNavigationParameters>, ISettingsTabViewModel, IDisposable, IDeviceUpdateViewModel
    {
        private const string kTabName = "tab_device_updates";
        private readonly ILog log;

        private readonly global::Redux.IStore<AppState> store;
        private readonly IDisposable storeSubscription;

        /// <summary>
        /// Starts at NoSystems and is recomputed by UpdateViewModelState after each store change;
        /// MustUseKonfig reads its current value.
        /// </summary>
        private readonly BehaviorSubject<EDeviceUpdateState> viewModelState;
#pragma warning disable IDISP008 // Don't assign member with injected and created disposables.
        private readonly IDisposable updatingDeviceCountWatcher;
#pragma warning restore IDISP008 // Don't assign member with injected and created disposables.
        private readonly ILocalisedTextProvider textProvider;
        private readonly BehaviorSubject<string> observableUpdateAllText;
        private readonly BehaviorSubject<int> observableUpdatingDeviceCount;
        /// <summary>
        /// Maps MAC address to the child view model; it holds the same instances as deviceList, so
        /// both are rebuilt together and UpdateAllDevices takes its keys from here.
        /// </summary>
        private readonly Dictionary<string, UpdatableDeviceViewModel> deviceViewModelLookup;

        private readonly BehaviorSubject<bool> tabLoaded;
        private readonly IWatchableThread watchableThread;
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Both full rebuilds and child state changes only Signal this object; its callback raises
        /// DeviceList through the watchable thread, and scheduling with disposeHandler keeps that
        /// raise from running after disposal.
        /// </summary>
        private readonly ModeratorMaxRate moderatorDeviceListChanged;

        private bool disposed;

        private bool hasDevices;
        private bool hasDevicesToUpdate;
        private bool hasDevicesButNoUpdates;
        private bool hasLegacyDevices;
        private bool onlyHasLegacyDevices;
        /// <summary>
        /// Set when any device's firmware parses to a version from 4.50.0 up to but not including
        /// 4.80.0; this forces the MustUseKonfig state.
        /// </summary>
        private bool hasFlaggedDavaarDevices;

        /// <summary>
        /// Replaced with a new list on every rebuild rather than cleared, so the enumerable handed
        /// out through DeviceList before a rebuild keeps its old contents.
        /// </summary>
        private List<IUpdatableDeviceViewModel> deviceList;

        public DeviceUpdateViewModel(IModel aModel) : base(aModel)
        {
            this.log = Mvx.Resolve<ILog>();
            this.store = Mvx.Resolve<global::Redux.IStore<AppState>>();
            this.textProvider = Mvx.Resolve<ILocalisedTextProvider>();
            this.watchableThread = Mvx.Resolve<IWatchableThread>();

            this.disposeHandler = new DisposeHandler();
            this.moderatorDeviceListChanged = new ModeratorMaxRate(1000, () =>
            {
                this.watchableThread.ScheduleWhenNotDisposed(this.disposeHandler, () =>
                {
                    this.RaisePropertyChanged(nameof(this.DeviceList));
                });
            });


            this.viewModelState = new BehaviorSubject<EDeviceUpdateState>(EDeviceUpdateState.NoSystems);
            this.tabLoaded = new BehaviorSubject<bool>(false);
            this.deviceList = new List<IUpdatableDeviceViewModel>();
            this.deviceViewModelLookup = new Dictionary<string, UpdatableDeviceViewModel>();
            this.observableUpdateAllText = new BehaviorSubject<string>(string.Empty);
            this.observableUpdatingDeviceCount = new BehaviorSubject<int>(0);

            // Enabled only while there are devices with updates and none is currently updating;
            // for example, two devices in the Updating status make the count 2 and disable the
            // command.
            this.CommandUpdateAll = new MvxCommand(
                this.UpdateAllDevices,
                () => this.HasDevicesToUpdate && this.observableUpdatingDeviceCount.Value == 0);

            this.storeSubscription = this.store
                .Select(state => state.DeviceUpdates)
                .DistinctUntilChanged() // Required due to updates to DeviceList triggering a UI (through RaisePropertyChanged) that leads to shouldUpdateDevice being true.
                .Subscribe(this.UpdateViewModel);

            // updatingDeviceCountWatcher fires whenever any progress occurs (including when done). As well as the count of devices being updated it contains
            // all the information about which have failed, so would be a good place to log Update Failures.
            // Making this a separate subscription to the main DeviceUpdates store avoids having to raise PropertyChanged events that the MonitoredDeviceViewModel
            // is subscribed to, preventing the need to subscribe to individual device's states.
            this.updatingDeviceCountWatcher = this.store
                .Select(state => state.DeviceUpdates.Devices.Values.Count(x => x.UpdateWorkerStatus == EUpdateWorkerStatus.Updating))
                .DistinctUntilChanged()
                .Subscribe(this.SetNewUpdatingDeviceCount);
        }

        public bool HasDevices
        {
            get => this.hasDevices;
            private set => this.SetProperty(ref this.hasDevices, value);
        }

        /// <summary>
        /// Changing this value also re-evaluates CommandUpdateAll, because its can-execute check
        /// reads this property.
        /// </summary>
        public bool HasDevicesToUpdate
        {
            get => this.hasDevicesToUpdate;
            private set
            {
                var changed = this.SetProperty(ref this.hasDevicesToUpdate, value);
                if (changed)
                {
                    this.CommandUpdateAll.RaiseCanExecuteChanged();
                }
            }
        }

        public bool HasDevicesButNoUpdates
        {
            get => this.hasDevicesButNoUpdates;
            private set => this.SetProperty(ref this.hasDevicesButNoUpdates, value);
        }

        public bool HasOnlyLegacyDevices
        {
            get => this.onlyHasLegacyDevices;
            private set => this.SetProperty(ref this.onlyHasLegacyDevices, value);
        }

        /// <summary>
        /// Derived from the tab state, so it raises no change event of its own; UpdateViewModel
        /// raises it after each state update.
        /// </summary>
        public bool MustUseKonfig => this.viewModelState.Value == EDeviceUpdateState.MustUseKonfig;
        /// <summary>
        /// True when an available legacy device exists but the tab is not already in the
        /// MustUseKonfig state.
        /// </summary>
        public bool ShouldShowKonfigFootnote => this.hasLegacyDevices && !this.MustUseKonfig;

        public IObservable<EDeviceUpdateState> ViewModelState => this.viewModelState;

        public IEnumerable<IUpdatableDeviceViewModel> DeviceList => this.deviceList;
        public string CommandUpdateAllText => this.observableUpdateAllText.Value;
        public IObservable<string> UpdateAllText => this.observableUpdateAllText;
        public IObservable<int> UpdatingDeviceCount => this.observableUpdatingDeviceCount;
        internal int InternalUpdatingDeviceCount => this.observableUpdatingDeviceCount.Value;

        public IMvxCommand CommandUpdateAll { get; }

        /// <summary>
        /// Pushes true to TabLoaded once the base initialisation is done.
        /// </summary>
        protected override void OnInitialised()
        {
            base.OnInitialised();
            this.tabLoaded.OnNext(true);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

#pragma warning disable IDISP010 // Avoid unbalanced disposal
#pragma warning disable IDISP025 // Class with no virtual dispose method should be sealed.
        /// <summary>
        /// The disposed flag makes repeat calls do nothing. The moderator and disposeHandler are
        /// disposed first so that no scheduled work runs against the subscriptions, children and
        /// subjects that are torn down after them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.disposed == false)
                {
                    this.disposed = true;

                    this.moderatorDeviceListChanged.Dispose();
                    this.disposeHandler.Dispose();

                    this.storeSubscription.Dispose();
                    this.updatingDeviceCountWatcher.Dispose();

                    this.deviceList.Clear();

                    foreach (var viewModel in this.deviceViewModelLookup.Values)
                    {
                        viewModel.Dispose();
                    }
                    this.deviceViewModelLookup.Clear();

                    this.observableUpdateAllText.Dispose();
                    this.observableUpdatingDeviceCount.Dispose();
                    this.tabLoaded.Dispose();
                }
            }
        }
#pragma warning restore IDISP010 // Avoid unbalanced disposal
#pragma warning restore IDISP025 // Class with no virtual dispose method should be sealed.

        public override bool IsRoot => false;

        /// <summary>
        /// Every store change is marshalled onto the watchable thread and rebuilt from scratch
        /// there. Any exception is logged rather than thrown, so one bad state does not end the
        /// subscription.
        /// </summary>
        private void UpdateViewModel(DeviceUpdateState state)
        {
            this.watchableThread.ScheduleWhenNotDisposed(this.disposeHandler, () =>
            {
                try
                {
                    var stringComparer = StringComparer.Ordinal;
                    // Keeps only devices that have a room name and that are updating or report an
                    // available update; each is reduced to its key, product id and room name.
                    var devicesWithUpdates = state.Devices
                        .Where(x => HasRoomName(x.Value) && DoesStateSuggestAvailableUpdate(x.Value))
                        .OrderBy(x => x.Value.ProductInformation.RoomName, stringComparer)
                        .Select(x => new DeviceWithUpdateInfo(x.Key, x.Value.ProductInformation.ProductId, x.Value.ProductInformation.RoomName))
                        .ToList();

                    // Counts a device when it is available or currently updating.
                    this.HasDevices = state.Devices.Where(d => d.Value.IsAvailable || d.Value.UpdateWorkerStatus == EUpdateWorkerStatus.Updating).Count() > 0;
                    this.HasDevicesToUpdate = devicesWithUpdates.Count > 0;
                    // With HasDevices true, exactly one of HasDevicesToUpdate and this flag holds.
                    this.HasDevicesButNoUpdates = this.HasDevices && devicesWithUpdates.Count == 0;

                    // Legacy means an available device that cannot update itself and whose room
                    // name differs from its key; a device without product information counts,
                    // because a null room name never equals the key.
                    var legacyDevices = state.Devices.Where(d => d.Value.IsAvailable && !d.Value.SupportsUpdating && d.Value.ProductInformation?.RoomName != d.Key);
                    this.hasLegacyDevices = legacyDevices.Any();

                    // Compares against every device, available or not, so a single unavailable
                    // device makes this false.
                    this.HasOnlyLegacyDevices = this.hasLegacyDevices && legacyDevices.Count() == state.Devices.Count();
                    this.hasFlaggedDavaarDevices = state.Devices.Any(
                        d =>
                        {
                            // Devices whose firmware version cannot be parsed are logged by UDN
                            // and count as not flagged.
                            if (Version.TryParse(d.Value.ProductInformation?.CurrentFirmwareVersion, out var version) == false)
                            {
                                log.Write($"Failed to parse firmware version for device with udn: {d.Value.ProductInformation?.Udn}");
                                return false;
                            }

                            var flagVersion = new Version(4, 80, 0);
                            var minDavaarVersion = new Version(4, 50, 0);

                            // For example, 4.60.1 is flagged, while 4.49.9 and 4.80.0 are not.
                            return version >= minDavaarVersion && version < flagVersion;
                        });

                    // Must follow every flag assignment above, because the state is computed from
                    // those values.
                    this.UpdateViewModelState();

                    this.RaisePropertyChanged(() => this.ShouldShowKonfigFootnote);
                    this.RaisePropertyChanged(() => this.MustUseKonfig);

                    // Snapshots the old children so each can be disposed before the list and
                    // lookup are replaced.
                    var deviceViewModelsToDelete = this.deviceList.ToArray();
                    foreach (var viewModel in deviceViewModelsToDelete)
                    {
                        (viewModel as IDisposable)?.Dispose();
                    }

                    this.deviceViewModelLookup.Clear();
                    this.deviceList = new List<IUpdatableDeviceViewModel>();
                    // Sorts by room name with ordinal comparison, then by MAC address, so two
                    // devices in the same room always come out in key order.
                    foreach (var device in devicesWithUpdates
                        .OrderBy(d => d.RoomName, stringComparer)
                        .ThenBy(d => d.MacAddress))
                    {
                        // Each child receives the store and a callback that re-signals the
                        // moderator when its own state changes.
                        var viewModel = new UpdatableDeviceViewModel(device.MacAddress, device.ProductId, this.store, this.log, this.OnUpdatableDeviceViewModelStateChanged);

                        this.deviceList.Add(viewModel);
                        this.deviceViewModelLookup.Add(device.MacAddress, viewModel);
                    }


                    // Coalesces the DeviceList change through the moderator instead of raising it
                    // immediately.
                    this.moderatorDeviceListChanged.Signal();
                }
                catch (Exception ex)
                {
                    this.log
                        .With(nameof(DeviceUpdateViewModel), nameof(this.UpdateViewModel))
                        .Write("Store subscription failed.", ex);
                }
            });
        }

        class DeviceWithUpdateInfo
        {
            public DeviceWithUpdateInfo(string macAddress, string productId, string roomName)
            {
                this.MacAddress = macAddress;
                this.ProductId = productId;
                this.RoomName = roomName;
            }

            public string RoomName { get; }
            public string MacAddress { get; }
            public string ProductId { get; }
        }

        /// <summary>
        /// The checks are ordered by priority. With no devices the state is NoSystems. Next, any
        /// flagged firmware or only legacy devices gives MustUseKonfig, even when updates exist.
        /// Then no updates gives NoUpdateAvailable, and otherwise UpdateAvailable.
        /// </summary>
        private void UpdateViewModelState()
        {
            var hasAnyDevices = this.HasDevices;
            var hasUpdates = this.HasDevicesToUpdate;
            var hasAnyDevicesToFlagAsKonfig = this.hasFlaggedDavaarDevices;
            var onlyHasLegacyDevices = this.onlyHasLegacyDevices;
            var onlyHasOlderDevices = this.HasDevicesButNoUpdates;

            var state = EDeviceUpdateState.NoSystems;
            if (hasAnyDevices == false)
            {
                state = EDeviceUpdateState.NoSystems;
            }
            else if (hasAnyDevicesToFlagAsKonfig || onlyHasLegacyDevices)
            {
                state = EDeviceUpdateState.MustUseKonfig;
            }
            else if (onlyHasOlderDevices)
            {
                state = EDeviceUpdateState.NoUpdateAvailable;
            }
            else if (hasUpdates)
            {
                state = EDeviceUpdateState.UpdateAvailable;
            }

            this.viewModelState.OnNext(state);
        }

        /// <summary>
        /// Runs on the watchable thread. It publishes the new count, swaps the button text and
        /// re-evaluates the command, since its can-execute check depends on the count being zero.
        /// </summary>
        private void SetNewUpdatingDeviceCount(int updatingDeviceCount)
        {
            this.watchableThread.ScheduleWhenNotDisposed(this.disposeHandler, () =>
            {
                try
                {
                    this.observableUpdatingDeviceCount.OnNext(updatingDeviceCount);

                    this.UpdateCommandAllText();

                    this.CommandUpdateAll?.RaiseCanExecuteChanged();
                }
                catch (Exception ex)
                {
                    this.log
                        .With(nameof(DeviceUpdateViewModel), nameof(this.SetNewUpdatingDeviceCount))
                        .Write("Store subscription failed.", ex);
                }
            });
        }

        /// <summary>
        /// Devices without product information or with an empty room name are left out of the
        /// update list.
        /// </summary>
        private bool HasRoomName(DeviceState deviceState)
        {
            return deviceState.ProductInformation != null
                && !string.IsNullOrEmpty(deviceState.ProductInformation.RoomName);
        }

        /// <summary>
        /// A device already in the Updating status is kept whatever its availability, so it stays
        /// listed while its update runs.
        /// </summary>
        private bool DoesStateSuggestAvailableUpdate(DeviceState deviceState)
        {
            var isAvailable = deviceState.IsAvailable;
            var supportsUpdating = deviceState.SupportsUpdating;
            var updateCheckStatusIsUpdateAvailable = deviceState.UpdateCheckStatus == EUpdateCheckStatus.UpdateAvailable;

            return deviceState.UpdateWorkerStatus == EUpdateWorkerStatus.Updating
                || (isAvailable && supportsUpdating && updateCheckStatusIsUpdateAvailable);
        }

        /// <summary>
        /// The MAC address is not used; any child change triggers the same list refresh.
        /// </summary>
        private void OnUpdatableDeviceViewModelStateChanged(string macAddress)
        {
            this.moderatorDeviceListChanged.Signal();
        }

        /// <summary>
        /// Every key in the lookup is sent in one action. The action is not dispatched when the
        /// lookup is empty, and that case is logged instead.
        /// </summary>
        private void UpdateAllDevices()
        {
            var macAddressesToUpdate = this.deviceViewModelLookup
                .Where(kvp => this.ShouldUpdateDevice(kvp.Value))
                .Select(kvp => kvp.Key)
                .ToList();

            if (macAddressesToUpdate.Any())
            {
                this.store.Dispatch(new UpdatableDevicePerformUpdate(macAddressesToUpdate));
            }
            else
            {
                this.log.With("DeviceUpdateViewModel", nameof(this.UpdateAllDevices)).Write($"No devices passed the {nameof(this.ShouldUpdateDevice)} test. Ignoring action dispatch.");
            }
        }

        private bool ShouldUpdateDevice(IUpdatableDeviceViewModel deviceViewModel)
        {
            return true;
        }

        private void UpdateCommandAllText()
        {
            // Shows the normal text when nothing is updating and the busy text otherwise; the
            // second argument is the fallback passed to the text provider.
            var txt = this.observableUpdatingDeviceCount.Value == 0
                ? this.textProvider.Text("device_updates_update_all_normal", "Update All")
                : this.textProvider.Text("device_updates_update_all_busy", "Updating...");
            this.observableUpdateAllText.OnNext(txt);
            this.RaisePropertyChanged(nameof(this.CommandUpdateAllText));
        }

        /// <summary>
        /// Reads and writes the selection flag held in the navigation parameters.
        /// </summary>
        public bool TabSelected
        {
            get => this.Parameters.Selected;
            set => this.Parameters.Selected = value;
        }

        public string Title => this.textProvider.Text(kTabName, "Firmware Updates");
        public IObservable<bool> TabLoaded => this.tabLoaded;
    }
}
