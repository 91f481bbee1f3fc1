/*
 * Maps MvvmCross visibility to an Android view state. Visible stays visible, and every other
 * value, such as Hidden or Collapsed, becomes Gone, so a hidden view gives up its layout space.
 */
using System;
using Android.Views;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;

namespace KazooAndroid
{
    public class ViewStateValueConverter : MvxValueConverter<MvxVisibility, ViewStates>
    {
        protected override ViewStates Convert(MvxVisibility value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == MvxVisibility.Visible)
            {
                return ViewStates.Visible;
            }
            else
            {
                return ViewStates.Gone;
            }
        }
    }
}
