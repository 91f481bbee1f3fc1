/*
 * Maps a bool to an Android resource URI for a standby icon: true gives the ic_action_standby_off
 * drawable and false gives ic_action_standby, both from the same package.
 */
using MvvmCross.Platform.Converters;
using System;

namespace KazooAndroid
{
    public class StandbyImageValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value)
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/ic_action_standby_off";
            }
            else
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/ic_action_standby";
            }
        }
    }
}
