/*
 * Shows a bound track list with multi-select actions and lets "more" messages toggle an item's
 * selection. Each MessageMore is delivered on the main thread and flips the checked state of the
 * list row at the item's index plus one. OnDestroyView disposes the subscription and resets the
 * choice mode, so no selection mode outlives the view.
 */
using System;
using Android.App;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using Android.OS;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

namespace KazooAndroid
{
    [MvxFragment(typeof (KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    [Android.Runtime.Register("uk.co.peldevio.kazoo.SimpleHeaderWithActionsTrackView")]
    public class SimpleHeaderWithActionsTrackView : SuspendableFragment
    {
        /// <summary>
        /// Kept in a field so the subscription stays alive while the view exists and can be
        /// disposed in OnDestroyView.
        /// </summary>
        MvxSubscriptionToken iMessageMore;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var playlistContainer = this.BindingInflate(Resource.Layout.SimpleHeaderWithActionsTrackView, null);
            var list = playlistContainer.FindViewById<ListView>(Resource.Id.List);
            // The listener gets the activity and the view model as IMediaEndpointViewModel, which
            // is null if the view model does not implement it.
            list.SetMultiChoiceModeListener(new TrackMultiChoiceModeListener(Activity, ViewModel as IMediaEndpointViewModel));
            var messenger = Mvx.Resolve<IMvxMessenger>();
            iMessageMore = messenger.SubscribeOnMainThread<MessageMore>((m) =>
            {
                // The row position is Index + 1, so an item with Index 0 toggles row 1. A checked
                // row becomes unchecked and the reverse.
                list.SetItemChecked(m.MediaDatumWithParent.Index + 1, !list.IsItemChecked(m.MediaDatumWithParent.Index + 1));
            });

            return playlistContainer;
        }
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Disposing the token stops further messages from reaching the list of a destroyed
            // view.
            iMessageMore.Dispose();
            var list = View.FindViewById<ListView>(Resource.Id.List);
            // Assigning ChoiceMode, even to its current value, makes the list end any open
            // multi-choice action mode.
            list.ChoiceMode = list.ChoiceMode;
        }
    }
}
