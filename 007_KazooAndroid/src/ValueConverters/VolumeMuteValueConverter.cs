/*
 * Picks the volume image by mute state: muted gives the mute drawable and unmuted the
 * ic_action_star drawable, each returned as an android.resource URI in the app's package.
 */
using System;
using System.Globalization;

using Kazoo.Core.ValueConverters;

using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class VolumeMuteValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool aIsMuted, Type targetType, object parameter, CultureInfo culture)
        {
            string fileName = (aIsMuted) ? "mute" : "ic_action_star";
            return string.Format("android.resource://{0}/drawable/{1}", "uk.co.peldevio.kazoo2", fileName);
        }
    }
}
