/*
 * Builds the rooms title as the localized action_rooms string followed by the count in brackets,
 * so a count of 3 ends in " (3)".
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content.Res;
using MvvmCross.Platform.Converters;

namespace KazooAndroid
{
    public class RoomsTitleValueConverter : MvxValueConverter<int, string>
    {
        protected override string Convert(int roomCount, Type targetType, object parameter, CultureInfo culture)
        {
            return $"{Application.Context.GetString(Resource.String.action_rooms)} ({roomCount})";
        }
    }
}
