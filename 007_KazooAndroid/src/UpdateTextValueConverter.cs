/*
 * Builds the update message by formatting update_text with the bound version as argument 0 and the
 * store name from Helper.GetStore as argument 1.
 */
using System;
using Android.App;
using Kazoo.Core.Peldevio;
using Peldevio;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class UpdateTextValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string aVersion, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Format(Application.Context.GetString(Resource.String.update_text), aVersion, Helper.GetStore());
        }
    }
}
