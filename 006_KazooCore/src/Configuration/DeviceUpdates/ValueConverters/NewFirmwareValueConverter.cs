/*
 * Builds the new-firmware label from a version string. The localised prefix is read once at
 * construction, and the version is appended to it on each conversion.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace Kazoo.Core.Configuration.DeviceUpdates.ValueConverters
{
    public class NewFirmwareValueConverter : MvxValueConverter<string, string>
    {
        internal const string kUnknown = "Unknown";
        private readonly string messagePrefix;

        public NewFirmwareValueConverter() : this(null)
        {
        }

        public NewFirmwareValueConverter(ILocalisedTextProvider textProvider)
        {
            // The parameterless constructor passes null, so the provider then comes from the Mvx
            // container and must be registered there.
            var resolvedTextProvider = textProvider ?? Mvx.Resolve<ILocalisedTextProvider>();
            messagePrefix = resolvedTextProvider.Text("DeviceUpdates.NewFirmware.Available", "New firmware available");
        }

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture) 
        {
            // Null or empty input becomes kUnknown; any other string is appended after the prefix
            // and ": " unchanged.
            var valueString = string.IsNullOrEmpty(value) ? kUnknown : value;
            return messagePrefix + ": " + valueString;
        }
    }
}
