/*
 * Gives the progress caption for a device update state: localised text for the updating, success
 * and failed states, and an empty string for every other state.
 */
using System;
using System.Globalization;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace Kazoo.Core.Configuration.DeviceUpdates.ValueConverters
{
    public class UpdateProgressValueConverter : MvxValueConverter<EUpdatableDeviceViewModelState, string>
    {
        private readonly ILocalisedTextProvider textProvider;

        public UpdateProgressValueConverter() : this(null)
        {
        }

        public UpdateProgressValueConverter(ILocalisedTextProvider textProvider)
        {
            // When given null, as from the parameterless constructor, the provider is resolved
            // once from the Mvx container and kept for all conversions.
            this.textProvider = textProvider ?? Mvx.Resolve<ILocalisedTextProvider>();
        }

        /// <summary>
        /// Text is looked up on every call rather than cached. States such as Unknown or
        /// FirmwareUpdateAvailable fall to the discard arm and give an empty caption.
        /// </summary>
        protected override string Convert(EUpdatableDeviceViewModelState value, Type targetType, object parameter, CultureInfo culture) => 
            value switch
            {
                EUpdatableDeviceViewModelState.Updating => textProvider.Text("device_updates_progress_updating", "Update in progress..."),
                EUpdatableDeviceViewModelState.UpdateSuccess => textProvider.Text("device_updates_progress_success", "Update successful!"),
                EUpdatableDeviceViewModelState.UpdateFailed => textProvider.Text("device_updates_progress_failed", "Failed to update device."),
                _ => string.Empty,
            };
    }
}
