/*
 * Presents one device's update status by watching the Redux store for the entries keyed by its MAC
 * address. The constructor projects each app state to a pair of device-update and Exakt entries
 * and passes only changed pairs to UpdateViewModel. UpdateViewModel queues its work onto the
 * watchable thread, copies product details, derives ViewModelState through CalculateViewModelState
 * and decides whether to show the Konfig Exakt compatibility warning. Each new ViewModelState is
 * reported to the owner through the callback, with the MAC address. Dispose ends both the
 * subscription and the dispose handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Configuration.Exakt.Store;
using Kazoo.Core.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyreTro.Os.App;
using Redux;
using meldaTo;
using Kazoo.Core.ValueConverters;
using Kazoo.Core.Messages;

namespace Kazoo.Core.Configuration.DeviceUpdates.ViewModels
{
    internal class UpdatableDeviceViewModel : MvxViewModel, IUpdatableDeviceViewModel
    {
        private readonly ILog log;
        private readonly IDisposable storeSubscription;
        /// <summary>
        /// Called with MacAddress each time ViewModelState takes a new value, so an owner holding
        /// many devices can tell which one changed.
        /// </summary>
        private readonly Action<string> onStateChangedCallback;
        private readonly IWatchableThread watchableThread;
        /// <summary>
        /// Passed to ScheduleWhenNotDisposed with every queued update, and disposed in Dispose.
        /// </summary>
        private readonly DisposeHandler disposeHandler;
        private string roomName;
        private string deviceName;
        private string modelName;
        private string productImage;
        private bool isDeviceAvailable;
        private string newFirmwareVersion;
        private EUpdatableDeviceViewModelState viewModelState;
        /// <summary>
        /// Starts empty rather than null, so it can be enumerated before the first store update.
        /// </summary>
        private IEnumerable<ExaktUpdate> exaktUpdates = Enumerable.Empty<ExaktUpdate>();
        private bool showKonfigExaktCompatibilityWarning = false;

        public UpdatableDeviceViewModel(string deviceMacAddress, string deviceProductId, IStore<AppState> store,
            ILog log, Action<string> onStateChangedCallback)
        {
            // Resolved from the Mvx container, so a watchable thread must be registered before
            // construction.
            watchableThread = Mvx.Resolve<IWatchableThread>();
            disposeHandler = new DisposeHandler();
            // Set before subscribing because the projection below reads MacAddress for every
            // state.
            MacAddress = deviceMacAddress;
            ProductId = deviceProductId;
            this.log = log;
            this.onStateChangedCallback = onStateChangedCallback;

            // Need to filter for this device's state only
            storeSubscription = store
                .Select(state =>
                {
                    // Grab the device state for our mac address
                    state.DeviceUpdates.Devices.TryGetValue(MacAddress, out var deviceUpdateState);
                    // Grab the exakt too
                    state.Exakt.Devices.TryGetValue(MacAddress, out var deviceExaktState);
                    // A missing key leaves its half of the pair null. UpdateViewModel skips all
                    // writes when the device entry is null and treats a null Exakt entry as having
                    // no external devices.
                    return (deviceUpdateState, deviceExaktState);
                })
                .DistinctUntilChanged() // The changed event will fire when any part of the state changes. Not just this device.
                .Subscribe(UpdateViewModel);
        }

        public string MacAddress { get; }

        public string ProductId { get; }

        public string RoomName
        {
            get => roomName;
            private set => SetProperty(ref roomName, value);
        }

        public string DeviceName
        {
            get => deviceName;
            private set => SetProperty(ref deviceName, value);
        }

        public string ModelName
        {
            get => modelName;
            private set => SetProperty(ref modelName, value);
        }

        public string ProductImage
        {
            get => productImage;
            private set => SetProperty(ref productImage, value);
        }

        public bool IsDeviceAvailable
        {
            get => isDeviceAvailable;
            private set => SetProperty(ref isDeviceAvailable, value);
        }
        
        public string NewFirmwareVersion
        {
            get => newFirmwareVersion;
            private set => SetProperty(ref newFirmwareVersion, value);
        }

        public bool ShowKonfigExaktCompatibilityWarning
        {
            get => showKonfigExaktCompatibilityWarning;
            private set => SetProperty(ref showKonfigExaktCompatibilityWarning, value);
        }

        public IEnumerable<ExaktUpdate> ExaktUpdates
        {
            get => exaktUpdates;
            private set => SetProperty(ref exaktUpdates, value);
        }
        
        public EUpdatableDeviceViewModelState ViewModelState
        {
            get => viewModelState;
            private set
            {
                // SetProperty returns false for an unchanged value, so a repeated state raises
                // neither PropertyChanged nor the callback.
                if (SetProperty(ref viewModelState, value))
                {
                    onStateChangedCallback?.Invoke(MacAddress);
                }
            }
        }

        /// <summary>
        /// Called by the store subscription. The external-device check runs on the caller's thread,
        /// and every property write is queued onto the watchable thread.
        /// </summary>
        public void UpdateViewModel((DeviceState deviceUpdateState, DeviceExaktState deviceExaktState) stateForeDevice)
        {
            var (updateState, state) = stateForeDevice;
            // True when any Exakt device has IsInternal false. A null Exakt entry gives false,
            // which turns the warning off.
            var hasExternalExaktDevices = state?.Devices.Any(x => x.IsInternal == false) ?? false;
            // Ensure all UI updates happen through the correct thread
            watchableThread.ScheduleWhenNotDisposed(disposeHandler, () =>
            {
                // An exception from any write is logged and does not escape the scheduled action.
                // Properties set before the throw keep their new values.
                try
                {
                    if (updateState != null)
                    {
                        RoomName = updateState.ProductInformation.RoomName;
                        DeviceName = updateState.ProductInformation.DeviceName;
                        ModelName = updateState.ProductInformation.Model;
                        ProductImage = updateState.ProductInformation.ProductImage;
                        IsDeviceAvailable = updateState.IsAvailable;

                        // Runs before NewFirmwareVersion is written, so a callback fired by a
                        // state change still sees the previous version.
                        CalculateViewModelState(updateState);
                        NewFirmwareVersion = updateState.PendingUpdateState?.NewFirmwareVersion;

                        var maxFirmwareVersion = new Version("99.99999.1");
                        // Show a warning if:
                        // The new firmware version >= the threshold version
                        // AND the current firmware version < the threshold version
                        // AND the device has external Exakt devices
                        // This gives a warning which recommends the user to remove Exakt entities pre update
                        if (!string.IsNullOrEmpty(NewFirmwareVersion) && 
                            !string.IsNullOrEmpty(updateState.ProductInformation.CurrentFirmwareVersion) && 
                            Version.TryParse(updateState.ProductInformation.CurrentFirmwareVersion, out var currentFirmwareVersion) && 
                            Version.TryParse(NewFirmwareVersion, out var newFirmwareVersion) 
                            && hasExternalExaktDevices)
                        {
                            // Example: with external devices present, a current version of "1.2.3"
                            // is below the threshold and a new version of "99.99999.1" equals it,
                            // so the warning shows. If both versions are at or above the
                            // threshold, the warning stays off. A missing or unparsable version
                            // takes the else branch.
                            ShowKonfigExaktCompatibilityWarning = currentFirmwareVersion < maxFirmwareVersion
                                                && newFirmwareVersion >= maxFirmwareVersion;
                        }
                        else
                        {
                            ShowKonfigExaktCompatibilityWarning = false;
                        }
                        // A null pending state gives an empty sequence rather than null.
                        ExaktUpdates = updateState.PendingUpdateState?.ExaktUpdates ?? Enumerable.Empty<ExaktUpdate>();
                    }
                }
                catch (Exception ex)
                {
                    // The entry names the device by MacAddress. The store subscription itself
                    // keeps running.
                    log.With(nameof(UpdatableDeviceViewModel), nameof(UpdateViewModel)).Write($"Store subscription for device '{MacAddress}' failed.", ex);
                }
            });
        }

        /// <summary>
        /// Each read builds a new command. Executing it publishes an OpenInPlatformBrowserMessage
        /// with a fixed address through the messenger resolved from Mvx.
        /// </summary>
        public IMvxCommand CommandOpenManageSystems => new MvxCommand(() =>
        {
            Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>().Publish(new OpenInPlatformBrowserMessage(this,
                "https://www.vendor.example/account/music-systems"));
        });
        
        private void CalculateViewModelState(DeviceState deviceState)
        {
            switch (deviceState.UpdateCheckStatus)
            {
                // The guard sends an update-available check during an active update to the default
                // arm, which gives Unknown.
                case teldaBex.DeviceUpdates.EUpdateCheckStatus.UpdateAvailable when deviceState.UpdateWorkerStatus != EUpdateWorkerStatus.Updating:
                    var hasExaktUpdate = deviceState.PendingUpdateState?.ExaktUpdates.Any() ?? false;
                    var hasFirmwareUpdate = !string.IsNullOrEmpty(deviceState.PendingUpdateState?.NewFirmwareVersion);

                    // Example: firmware "2.1" with no Exakt updates gives FirmwareUpdateAvailable,
                    // and Exakt updates without firmware give ExaktUpdateAvailable. Both, or
                    // neither, give CombinedUpdateAvailable.
                    if (hasFirmwareUpdate && !hasExaktUpdate)
                    {
                        ViewModelState = EUpdatableDeviceViewModelState.FirmwareUpdateAvailable;
                    }
                    else if (!hasFirmwareUpdate && hasExaktUpdate)
                    {
                        ViewModelState = EUpdatableDeviceViewModelState.ExaktUpdateAvailable;
                    }
                    else
                    {
                        ViewModelState = EUpdatableDeviceViewModelState.CombinedUpdateAvailable;
                    }
                    break;
                case teldaBex.DeviceUpdates.EUpdateCheckStatus.NoUpdates:
                    // A worker status not listed here leaves ViewModelState unchanged, so the last
                    // result stands. Timeout is shown the same as Failed.
                    switch (deviceState.UpdateWorkerStatus)
                    {
                        case EUpdateWorkerStatus.Updating:
                            ViewModelState = EUpdatableDeviceViewModelState.Updating;
                            break;
                        case EUpdateWorkerStatus.Failed:
                        case EUpdateWorkerStatus.Timeout:
                            ViewModelState = EUpdatableDeviceViewModelState.UpdateFailed;
                            break;
                        case EUpdateWorkerStatus.Success:
                            ViewModelState = EUpdatableDeviceViewModelState.UpdateSuccess;
                            break;
                    }
                    break;
                default:
                    ViewModelState = EUpdatableDeviceViewModelState.Unknown;
                    break;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler passed to ScheduleWhenNotDisposed is disposed first, then the
                // subscription, so no further pairs reach UpdateViewModel.
                disposeHandler.Dispose();
                storeSubscription.Dispose();
            }
        }
    }
}
