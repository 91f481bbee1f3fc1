/*
 * Builds a room title. When no room is set it shows a prompt or the room wanted, and otherwise it
 * shows the room name with any listener count.
 */
using System;
using System.Globalization;
using Android.Content.Res;
using Android.Runtime;
using Android.Views.InputMethods;
using Java.Security;
using Kazoo.Core;
using MvvmCross.Platform.Converters;
using Application = Android.App.Application;

namespace KazooAndroid
{
    public class TitleValueConverter : MvxValueConverter<RoomStatus, string>
    {
        protected override string Convert(RoomStatus value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a room, DesiredRoom picks the text: null gives open_selections, otherwise
            // desired_room is formatted with it.
            if (value != null && value.Room == null)
            {
                if (value.DesiredRoom == null)
                {
                    return Application.Context.GetString(Resource.String.open_selections);
                }
                else
                {
                    return string.Format(Application.Context.GetString(Resource.String.desired_room), value.DesiredRoom);
                }
            }
            // Two listeners on Kitchen give "Kitchen  +2", with two spaces; zero listeners give
            // just the name.
            if (value.Listeners > 0)
            {
                return string.Format("{0}  +{1}", value.Room.Name, value.Listeners);
            }
            return value.Room.Name;

        }   
    }
}
