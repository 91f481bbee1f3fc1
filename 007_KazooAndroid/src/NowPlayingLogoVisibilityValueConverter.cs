/*
 * Shows the now playing logo only when the room's channel type is spotify in any letter case; a
 * null room, channel or type gives Gone, in step with the null logo URI.
 */
using System;
using System.Globalization;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class NowPlayingLogoVisibilityValueConverter : MvxValueConverter<IRoomInfo, ViewStates>
    {
        protected override ViewStates Convert(IRoomInfo value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value?.Channel?.Type?.ToLowerInvariant() == "spotify")
            {
                return ViewStates.Visible;
            }
            return ViewStates.Gone;
        }
    }
}
