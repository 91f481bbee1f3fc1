/*
 * Shows the room list in a toolbar activity and keeps the current room checked. SelectRoom runs
 * once at creation and again whenever the view model reports a change to RoomCount or Room. The
 * options menu either refreshes rooms, also publishing an info notification, or puts all rooms in
 * standby. The title is bound to the room count.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using KazooAndroid.Base;
using KazooAndroid.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;
using System.Collections;

namespace KazooAndroid
{
    [Activity(Name = "uk.co.peldevio.kazoo.RoomsActivity", Label = "@string/action_rooms", Icon = "@drawable/Icon")]
    public class RoomsView : SuspendableChildActivity
    {
        /// <summary>
        /// Set in OnCreate from the bound view model, and the menu handlers rely on it.
        /// </summary>
        private RoomsViewModel iViewModel;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.rooms, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_refresh:
                    iViewModel.CommandRefresh.Execute(null);
                    // The notification is posted as soon as the refresh command is issued.
                    Mvx.Resolve<IMvxMessenger>().Publish(new MessageNotification(this, EMessageNotificationType.Info, EMessageNotification.RefreshRooms));
                    return true;
                case Resource.Id.action_standbyall:
                    iViewModel.CommandStandbyAll.Execute(null);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle bundle)
        {
            OnCreateWithToolBar(bundle, Resource.Layout.rooms);

            MvxListView list = FindViewById<MvxListView>(Resource.Id.roomlist);

            list.Adapter = new AlternatingListAdapter(this, (IMvxAndroidBindingContext)this.BindingContext);
            list.FastScrollEnabled = true;

            this.iViewModel = this.ViewModel as RoomsViewModel;

            // update the current selection when the room list is reloaded
            iViewModel.PropertyChanged += delegate (System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "RoomCount")
                {
                    this.SelectRoom();
                }
                else if (e.PropertyName == "Room")
                {
                    this.SelectRoom();
                }
            };
            // and mark the current room among those already listed
            this.SelectRoom();

            this.CreateBinding().For("Title").To<RoomsViewModel>(vm => vm.RoomCount).WithConversion("RoomsTitle").Apply();
        }

        private void SelectRoom()
        {
            IModel model = Mvx.Resolve<IModel>();

            // update the current selection when the room list is reloaded
            if (iViewModel.Rooms != null && model.Room != null && model.Room.Value.Room != null)
            {
                MvxListView list = FindViewById<MvxListView>(Resource.Id.roomlist);

                IEnumerable collection = list.Adapter.ItemsSource;

                // Every adapter item moves the index on, including items that are not rooms, so i
                // is the adapter position. For example, items [RoomItem Kitchen, RoomItem Lounge]
                // with Lounge as the current room give i = 1.
                int i = 0;
                foreach (object item in collection)
                {
                    if (item is RoomItem)
                    {
                        // Rooms are matched by name, not by object identity.
                        if (((RoomItem)item).Room.Name == model.Room.Value.Room.Name)
                        {
                            break;
                        }
                    }

                    i++;
                }

                ((Android.Widget.AbsListView)(list)).SetItemChecked(i, true);
            }
        }
    }
}
