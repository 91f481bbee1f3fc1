/*
 * Formats a count of seconds as m:ss, or as h:mm:ss once it reaches an hour. For example, 125
 * gives 2:05 and 3725 gives 1:02:05; minutes are unpadded in the short form.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace Kazoo.Core.ValueConverters
{
    public class TimeInMinutesAndSecondsValueConverter : MvxValueConverter<UInt32, String>
    {
        protected override string Convert(UInt32 aValue,
            Type aTargetType,
            object aParameter,
            CultureInfo aCulture)
        {
            var timeSpan = TimeSpan.FromSeconds(aValue);
            if (timeSpan.Hours > 0)
            {
                return string.Format("{0}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }

            return string.Format("{0}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
        }
    }
}
