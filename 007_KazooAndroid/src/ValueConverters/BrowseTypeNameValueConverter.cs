/*
 * Turns a browse view mode into its localised label, matching on the enum member's name. Any value
 * other than List or Grid, including an unnamed numeric value, gets the Auto label.
 */
using System;
using System.Globalization;
using Android.App;
using Application = Android.App.Application;
using Kazoo.Core;
using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class BrowseTypeNameValueConverter : MvxValueConverter<EBrowseView, String>
    {
        protected override string Convert(EBrowseView value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values with no defined name give a number from ToString, which matches no case and
            // falls to default.
            switch (value.ToString ())
            {
                case "Auto":
                    return Application.Context.GetString(Resource.String.kListToggleAuto);
                case "List":
                    return Application.Context.GetString(Resource.String.kListToggleList);
                case "Grid":
                    return Application.Context.GetString(Resource.String.kListToggleGrid);
                default:
                    return Application.Context.GetString(Resource.String.kListToggleAuto);
            }
        }
    }
}
