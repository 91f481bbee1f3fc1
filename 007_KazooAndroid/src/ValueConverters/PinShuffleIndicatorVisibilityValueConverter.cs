/*
 * Turns the core pin shuffle indicator converter's result into a visibility: Gone when it is false
 * and Visible when it is true.
 */
using System;
using System.Globalization;
using Android.Views;
using Kazoo.Core.ValueConverters;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace KazooAndroid.ValueConverters
{
    public class PinShuffleIndicatorVisibilityValueConverter : MvxValueConverter<IMediaPreset, ViewStates>
    {
        readonly PinShuffleIndicatorValueConverter converter;

        public PinShuffleIndicatorVisibilityValueConverter()
        {
            converter = new PinShuffleIndicatorValueConverter();
        }

        protected override ViewStates Convert(IMediaPreset value, Type targetType, object parameter, CultureInfo culture)
        {
            // The inner result is cast to bool, so that converter must return a boolean for this
            // value.
            if (!(bool)converter.Convert(value, targetType, parameter, culture))
            {
                return ViewStates.Gone;
            }

            return ViewStates.Visible;
        }
    }
}
