/*
 * Fragment listing tracks under a header. The list's multi-select goes through a track listener
 * built on the view model's media endpoint interface, and the header button can open its own
 * action mode. OnDestroyView closes the list's modal selection and any header action mode.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Content;
using MvvmCross.Droid.Views;
using MvvmCross.Core.ViewModels;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using KazooAndroid.Controls;
using MvvmCross.Binding.Droid.Views;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.MyMusicTrackView")]
    public class MyMusicTrackView : SuspendableFragment
    {
        private ActionMode iActionMode;
        /// <summary>
        /// Layout and list id are kept as constants so OnCreateView and OnDestroyView look up the
        /// same list.
        /// </summary>
        private const int Layout = Resource.Layout.MyMusicTrackView;
        private const int ListView = Resource.Id.list;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);

            var view = this.BindingInflate(Layout, null);

            var trackListView = view.FindViewById<MvxListViewWithHeader>(ListView);
            
            // The listener receives the view model as IMediaEndpointViewModel, while the header
            // uses it as MyMusicTrackViewModel.
            trackListView.SetMultiChoiceModeListener(new TrackMultiChoiceModeListener( this.Activity,this.ViewModel as IMediaEndpointViewModel));

            var vm = this.ViewModel as MyMusicTrackViewModel;

          Helper.AttachActionModeToHeader(trackListView.HeaderView.FindViewById<Button>(Resource.Id.button), vm, view, actionMode => iActionMode = actionMode);

            return view;
        }

        private IMediaEndpointViewModel MediaEndpointViewModel
        {
            get { return this.ViewModel as IMediaEndpointViewModel; }
        }

        public override void OnDestroyView ()
        {
            base.OnDestroyView ();

            var view = this.View;
            var trackListView = view.FindViewById<ListView>(ListView);
            // Re-setting the current choice mode finishes the list's active multi-choice action
            // mode.
            trackListView.ChoiceMode = trackListView.ChoiceMode;

            // Null if no header action mode was started.
            if (iActionMode != null) {
                iActionMode.Finish ();
            }
        }
    }
}
