/*
 * Returns the compatibility warning resource parsed as HTML into styled text. The bool input is
 * ignored, so the text is the same whatever the flag says.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Text;
using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class ExaktCompatibilityWarningValueConverter : MvxValueConverter<bool, ISpanned>
    {
        protected override ISpanned Convert(bool showWarning, Type targetType, object parameter, CultureInfo culture)
        {
            var html = Application.Context.GetString(Resource.String.ExaktCompatibilityWarning);

            return Html.FromHtml(html, FromHtmlOptions.ModeCompact);
        }
    }
}
