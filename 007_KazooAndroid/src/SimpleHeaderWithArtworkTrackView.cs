/*
 * Shows a bound track list under an artwork header, with multi-select actions driven by
 * TrackMultiChoiceModeListener. MessageMore messages, handled on the main thread, toggle the
 * checked state of the row at the item's index plus one. On view destruction the subscription is
 * disposed and the choice mode is reassigned to close any selection mode.
 */
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace KazooAndroid
{
    [MvxFragment(typeof (KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    [Android.Runtime.Register("uk.co.peldevio.kazoo.SimpleHeaderWithArtworkTrackView")]
    public class SimpleHeaderWithArtworkTrackView : SuspendableFragment
    {
        /// <summary>
        /// Holding the token keeps the messenger subscription in effect until OnDestroyView
        /// disposes it.
        /// </summary>
        MvxSubscriptionToken iMessageMore;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var playlistContainer = this.BindingInflate(Resource.Layout.SimpleHeaderWithArtworkTrackView, null);
            var list = playlistContainer.FindViewById<ListView>(Resource.Id.List);
            list.SetMultiChoiceModeListener(new TrackMultiChoiceModeListener(Activity, ViewModel as IMediaEndpointViewModel));
            var messenger = Mvx.Resolve<IMvxMessenger>();
            iMessageMore = messenger.SubscribeOnMainThread<MessageMore>((m) =>
            {
                // The offset of one maps item Index 2 to list row 3, and that row's checked state
                // is inverted.
                list.SetItemChecked(m.MediaDatumWithParent.Index + 1, !list.IsItemChecked(m.MediaDatumWithParent.Index + 1));
            });

            return playlistContainer;
        }
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // After disposal, no MessageMore reaches the list that belonged to the destroyed view.
            iMessageMore.Dispose();
            var list = View.FindViewById<ListView>(Resource.Id.List);
            // Setting the mode again, with the same value, ends an active multi-choice action mode
            // on the list.
            list.ChoiceMode = list.ChoiceMode;
        }
    }
}
