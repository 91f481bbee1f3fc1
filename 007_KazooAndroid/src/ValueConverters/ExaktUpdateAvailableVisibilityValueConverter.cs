/*
 * Makes the update badge visible only for the Exakt-only and combined update states. Every other
 * state gets Gone, so the badge takes no space. Each state is also written to the console.
 */
using System;
using System.Globalization;
using Android.Views;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class ExaktUpdateAvailableVisibilityValueConverter : MvxValueConverter<EUpdatableDeviceViewModelState, ViewStates>
    {
        protected override ViewStates Convert(EUpdatableDeviceViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            Console.WriteLine("view model state: " + value);
            if (value == EUpdatableDeviceViewModelState.ExaktUpdateAvailable || value == EUpdatableDeviceViewModelState.CombinedUpdateAvailable)
            {
                return ViewStates.Visible;
            }
            else
            {
                return ViewStates.Gone;
            }
        }
    }
}
