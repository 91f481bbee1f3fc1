/*
 * Maps a device update state to a view visibility for bindings. The view is shown only once an
 * update has finished, whether it succeeded or failed. It is Gone, and so removed from layout, in
 * every other state, including while updating.
 */
using System;
using System.Globalization;

using Android.Views;

using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;

using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class FirmwareUpdateAvailableVisibilityValueConverter : MvxValueConverter<EUpdatableDeviceViewModelState, ViewStates>
    {
        protected override ViewStates Convert(EUpdatableDeviceViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case EUpdatableDeviceViewModelState.UpdateSuccess:
                case EUpdatableDeviceViewModelState.UpdateFailed:
                    return ViewStates.Visible;
                default:
                    return ViewStates.Gone;
            }
        }
    }
}
