/*
 * Chooses between two localised update prompts. True selects the message that no discovered system
 * supports update checking here; false selects the message asking the user to update through the
 * desktop tool first. Each key carries an English fallback for the text provider.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class KonfigMessageValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();
            return value 
                ? textProvider.Text("device_updates_all_systems_unsupported_konfig_prompt", "The discovered systems do not support update checking via Kazoo. \n\nPlease use Konfig on your Mac or PC to check for updates for these systems.") 
                : textProvider.Text("device_updates_pre_davaar_80_konfig_prompt", "Please use Konfig on your Mac or PC to update your systems. \n\nAfter this update has taken place, supported systems will be updatable from here.");
        }
    }
}
