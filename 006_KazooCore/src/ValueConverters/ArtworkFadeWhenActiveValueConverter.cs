/*
 * Maps a boolean active flag to a fade factor: 0.15 when active, 1.0 otherwise. The converter
 * parameter is ignored.
 */
using System;
using System.Globalization;

namespace Kazoo.Core.ValueConverters
{
    public class ArtworkFadeWhenActiveValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<bool, float>
    {
        protected override float Convert(bool aActive, Type targetType, object aBuffering, CultureInfo culture)
        {
            if (aActive)
            {
                return 0.15f;
            }

            return 1.0f;
        }
    }
}
