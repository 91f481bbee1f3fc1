/*
 * Gives the drawable URI of the Spotify logo when the room's channel type is spotify ignoring
 * case, and null otherwise, including when room, channel or type is null.
 */
using System;
using Kazoo.Core;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class NowPlayingLogoValueConverter : MvxValueConverter<IRoomInfo, string>
    {
        protected override string Convert(IRoomInfo value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value?.Channel?.Type?.ToLowerInvariant() == "spotify")
            {
                return "android.resource://uk.co.peldevio.kazoo2/drawable/spotify_logo";
            }
            return null;
        }
    }
}
