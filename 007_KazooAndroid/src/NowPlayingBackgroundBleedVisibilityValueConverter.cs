/*
 * Hides the now playing background bleed when the room's channel type is spotify in any letter
 * case, and shows it otherwise, including when the room, channel or type is null.
 */
using System;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class NowPlayingBackgroundBleedVisibilityValueConverter : MvxValueConverter<IRoomInfo, ViewStates>
    {
        protected override ViewStates Convert(IRoomInfo value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value?.Channel?.Type?.ToLowerInvariant() == "spotify")
            {
                return ViewStates.Gone;
            }
            return ViewStates.Visible;
        }
    }
}
