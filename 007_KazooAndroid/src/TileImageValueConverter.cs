/*
 * Turns a tile image name into the app's drawable resource URI by appending the value as given
 * after /drawable/.
 */
using System;
using KazooAndroid;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class TileImageValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return $"android.resource://{"uk.co.peldevio.kazoo2"}/drawable/{value}";
        }
    }
}
