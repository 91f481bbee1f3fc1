/*
 * Shows a preset's index as text, minus an optional integer base. For example, index 5 with
 * parameter 1 shows "4"; any non-int parameter leaves the index unadjusted.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class PinIndexValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaPreset, string>
    {
        protected override string Convert(IMediaPreset preset, Type targetType, object parameter, CultureInfo culture)
        {
            // Caller can pass in a base index to adjust.
            int baseIndex = 0;
            if( parameter is int)
            {
                baseIndex = (int)parameter;
            }

            int index = (int)preset.Index - baseIndex;
            return index.ToString();
        }
    }
}
