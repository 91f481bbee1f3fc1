/*
 * Contract for the screen that lists devices with pending updates. Boolean flags and an observable
 * state decide what the screen shows. It also holds the per-device list and an update-all command
 * with its label, plus observable update text and a stream of how many devices are updating.
 */
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;

namespace Kazoo.Core.Configuration.DeviceUpdates.ViewModels
{
    public interface IDeviceUpdateViewModel : IMvxViewModel
    {
        bool HasDevices { get; }
        bool HasDevicesToUpdate { get; }
        bool HasDevicesButNoUpdates { get; }
        bool HasOnlyLegacyDevices { get; }
        bool MustUseKonfig { get; }
        bool ShouldShowKonfigFootnote { get; }

        IObservable<EDeviceUpdateState> ViewModelState { get; }
        IEnumerable<IUpdatableDeviceViewModel> DeviceList { get; }

        IMvxCommand CommandUpdateAll { get; }
        String CommandUpdateAllText { get; }

        IObservable<String> UpdateAllText { get; }
        IObservable<int> UpdatingDeviceCount { get; }
    }
}
