/*
 * Puts the playlist name into the localised title format string.
 */
using System;
using System.Globalization;
using Android.App;
using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class PlaylistTitleValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return String.Format(Application.Context.GetString(Resource.String.kPlaylistTitleFormat), value);
        }
    }
}
