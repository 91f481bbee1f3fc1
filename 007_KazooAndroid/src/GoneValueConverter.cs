/*
 * Maps a bool binding to view visibility, using Gone for false so the hidden view also gives up
 * its layout space.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using Android.Views;

namespace KazooAndroid
{
    public class GoneValueConverter : MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool aVisible, Type targetType, object parameter, CultureInfo culture)
        {
			return aVisible ? ViewStates.Visible : ViewStates.Gone;
        }
    }

}
