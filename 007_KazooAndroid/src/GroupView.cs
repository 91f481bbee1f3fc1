/*
 * Activity for the group screen. It keeps the room-name label in step with the GroupViewModel's
 * Room: it subscribes to Room changes and also calls UpdateRoomName once for the current value.
 */
using Android.App;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Core.ViewModels;

namespace KazooAndroid
{
    [Activity(Name = "uk.co.peldevio.kazoo.GroupActivity", Label = "@string/action_group", Icon = "@drawable/Icon")]
    public class GroupView : SuspendableChildActivity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            this.OnCreateWithToolBar(bundle, Resource.Layout.activity_group);
            (this.ViewModel as GroupViewModel).PropertyChanged += delegate (object s, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if(e.PropertyName == "Room")
                {
                    UpdateRoomName();
                }
            };
            UpdateRoomName();

        }

        void UpdateRoomName()
        {
            var label = this.FindViewById<TextView>(Resource.Id.lbl_roomname);
            if (label != null)
            {
                // If the view model or its Room is null, the name argument is null and
                // string.Format renders it as empty text; a missing label is skipped.
                label.Text = string.Format(Resources.GetString(Resource.String.roomname), (this.ViewModel as GroupViewModel)?.Room?.Name);
            }
        }
    }
}
