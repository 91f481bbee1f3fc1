/*
 * Builds the album track list fragment. It inflates the bound layout, attaches a track
 * multi-choice listener, and makes the header button open an action mode. It also subscribes on
 * the main thread to MessageMore, toggling a row's checked state. OnDestroyView disposes the
 * subscription, resets the list's choice state and finishes any action mode the header opened.
 */
using Kazoo.Core;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel))]
    [Register("uk.co.peldevio.kazoo.MyMusicAlbumView")]
    public class MyMusicAlbumView : SuspendableFragment
    {
        /// <summary>
        /// Set by the header button callback and finished when the view is destroyed.
        /// </summary>
        private ActionMode iActionMode;
        private MvxSubscriptionToken iMessageMore;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.mymusic_album, null);

            MyMusicAlbumViewModel viewModel = this.ViewModel as MyMusicAlbumViewModel;

            MvxListViewWithHeader list = view.FindViewById<MvxListViewWithHeader>(Resource.Id.mymusic_album_list);

            list.SetMultiChoiceModeListener(new TrackMultiChoiceModeListener(this.Activity, viewModel));

            Helper.AttachActionModeToHeader(list.HeaderView.FindViewById<Button>(Resource.Id.play_options), viewModel, view, (actionMode) =>
            {
                iActionMode = actionMode;
            });

            IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();
            iMessageMore = messenger.SubscribeOnMainThread<MessageMore>((m) =>
            {
                // The row position is the datum index plus one, so index 4 toggles position 5.
                list.SetItemChecked(m.MediaDatumWithParent.Index + 1, !list.IsItemChecked(m.MediaDatumWithParent.Index + 1));
            });

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            iMessageMore.Dispose();

            MvvmCross.Binding.Droid.Views.MvxListViewWithHeader list = this.View.FindViewById<MvxListViewWithHeader>(Resource.Id.mymusic_album_list);

            // Assigning the current choice mode back makes Android reset the list's checked items,
            // which also ends any multi-choice action mode the list started.
            list.ChoiceMode = list.ChoiceMode;

            if (iActionMode != null)
            {
                iActionMode.Finish();
            }
        }
    }
}
