/*
 * Formats the bitrate tag as whole kilobits per second, parsing it as an unsigned count of bits
 * per second. For example, "320000" becomes "320 kbps" and "128600" becomes "129 kbps".
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataBitrateValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var val = value[tm.Audio.Bitrate];
            if ((val != null) && (val.Value != null))
            {
                uint result = 0;
                // Missing, null or non-numeric values, including negative numbers, return null
                // instead of text.
                if (uint.TryParse(val.Value, out result))
                {
                    return string.Format("{0} kbps", Math.Round(result / 1000.0f));
                }
            }

            return null;
        }
    }
}
