/*
 * Shows a track list that supports multi-choice selection and lets MessageMore messages toggle a
 * row's checked state. OnCreateView installs the multi-choice listener and subscribes on the main
 * thread. OnDestroyView must follow to release that subscription and close any open choice mode.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using KazooAndroid.Controls;
using Kazoo.Core;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using KazooAndroid.Helpers;
using MvvmCross.Droid.Shared.Attributes;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using MvvmCross.Binding;
using KazooAndroid.ViewModels;
using MvvmCross.Platform.UI;
using MvvmCross.Platform;
using Android.Widget;
using Android.Support.Design.Widget;
using MvvmCross.Binding.Droid.Views;
using Android.App;
using android.support.v4.view;
using MvvmCross.Plugins.Messenger;
using uk.co.peldevio.kazoo;
using MvvmCross.Droid.Support.V7.AppCompat.Cirrious;
using Android.Views.InputMethods;
using static Android.Widget.AbsListView;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.SimpleHeaderTrackView")]
	[MvxFragment(typeof(KazooViewModel), Resource.Id.HeaderTrackView, false)]
    public class SimpleHeaderTrackView : SuspendableFragment
    {
        /// <summary>
        /// Holding this token keeps the messenger subscription alive, and disposing it ends the
        /// subscription.
        /// </summary>
        MvxSubscriptionToken iMessageMore;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.SimpleHeaderTrackView, null);
            ListView list = view.FindViewById<ListView>(Resource.Id.TrackList);
            // The listener gets the activity and the view model as IMediaEndpointViewModel; it
            // handles the list's multi-choice action mode.
            list.SetMultiChoiceModeListener(new TrackMultiChoiceModeListener(Activity, ViewModel as IMediaEndpointViewModel));
            var mv = Mvx.Resolve<IMvxMessenger>();
            iMessageMore = mv.SubscribeOnMainThread<MessageMore>(
              m =>
              {
                  // List rows are offset by one from the item index, so item 0 toggles row 1. Each
                  // message flips that row's current check.
                  list.SetItemChecked(m.MediaDatumWithParent.Index + 1, !list.IsItemChecked(m.MediaDatumWithParent.Index + 1));
              });
            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Disposing the token stops further messages from reaching the list that is being torn
            // down.
            iMessageMore.Dispose();
            ListView list = View.FindViewById<ListView>(Resource.Id.TrackList);
            // Setting the choice mode to its own value makes the list finish any open multi-choice
            // action mode.
            list.ChoiceMode = list.ChoiceMode;
        }
    }
}
