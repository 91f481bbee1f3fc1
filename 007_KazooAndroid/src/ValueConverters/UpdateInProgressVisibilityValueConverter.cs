/*
 * Two converters turn a device update state into view visibility for bindings. The first shows its
 * view only while an update is running. The second also keeps the view visible after the update
 * ends, whether it succeeded or failed. In all other states both return Gone, which removes the
 * view from layout rather than just hiding it.
 */
using System;
using System.Globalization;

using Android.Views;

using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;

using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class UpdateInProgressVisibilityValueConverter : MvxValueConverter<EUpdatableDeviceViewModelState, ViewStates>
    {
        protected override ViewStates Convert(EUpdatableDeviceViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == EUpdatableDeviceViewModelState.Updating)
            {
                return ViewStates.Visible;
            }
            return ViewStates.Gone;
        }
    }

    public class UpdateInProgressOrFinishedVisibilityValueConverter : MvxValueConverter<EUpdatableDeviceViewModelState, ViewStates>
    {
        protected override ViewStates Convert(EUpdatableDeviceViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case EUpdatableDeviceViewModelState.Updating:
                case EUpdatableDeviceViewModelState.UpdateSuccess:
                case EUpdatableDeviceViewModelState.UpdateFailed:
                    return ViewStates.Visible;
                default:
                    return ViewStates.Gone;
            }
        }
    }
}
