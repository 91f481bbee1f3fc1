/*
 * Builds the update button label by filling update_button_text with the store name from
 * Helper.GetStore; the bound value itself is ignored.
 */
using System;
using Android.App;
using Kazoo.Core.Peldevio;
using Peldevio;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class UpdateButtonTextValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string aNull, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Format(Application.Context.GetString(Resource.String.update_button_text), Helper.GetStore());
        }
    }
}
