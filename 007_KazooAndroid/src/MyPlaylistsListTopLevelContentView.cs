/*
 * Fragment for the top-level playlists list. Its view model wraps an IMediaEndpointViewModel, and
 * the inner model drives the list's multi-select. When the fragment sits in the top_level_content
 * container and the activity also has a sub_content view, it navigates into the first item once. A
 * flag saved in instance state prevents repeating that navigation.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Fragment = Android.Support.V4.App.Fragment;
using MvvmCross.Platform;
using Debug = System.Diagnostics.Debug;

namespace KazooAndroid
{
    /// <summary>
    /// Adds no members; it gives the MvxFragment attribute a distinct view model type to pair with
    /// this fragment.
    /// </summary>
    [Register("uk.co.peldevio.kazoo.MyPlaylistsListTopLevelContentViewModel")]
    public class MyPlaylistsListTopLevelContentViewModel : WrappedMediaEndpointViewModel
    {
        public MyPlaylistsListTopLevelContentViewModel(IMediaEndpointViewModel aModel) : base(aModel)
        {
            
        }
    }
   
    
    [MvxFragment(typeof(KazooViewModel), 0, ViewModelType=typeof(MyPlaylistsListTopLevelContentViewModel))]
    [Register("uk.co.peldevio.kazoo.MyPlaylistsListTopLevelContentView")]
    public class MyPlaylistsListTopLevelContentView : SuspendableFragment
    {
        /// <summary>
        /// Set once first-item navigation has completed; restored and saved via the
        /// kViewInitialised key.
        /// </summary>
        private bool iViewInitialised;
        const string kViewInitialised = "__ViewInitialised";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.MyPlaylistsListTopLevelContentView, null);
            var trackListView = view.FindViewById<ListView>(Resource.Id.list);

            IModel model = Mvx.Resolve<IModel>();

            // The fragment's view model must implement IWrappedMediaEndpointViewModel; the inner
            // model is used for selection and navigation.
            IMediaEndpointViewModel wvm = ((this.ViewModel as IWrappedMediaEndpointViewModel)).ViewModel;

            trackListView.SetMultiChoiceModeListener(new ContainerMultiChoiceModeListener(this.Activity, wvm));

            // All three conditions must hold: the top-level container, a sub_content view in the
            // activity, and navigation not yet done.
            if (ContainerViewId == Resource.Id.top_level_content && Activity.FindViewById(Resource.Id.sub_content) != null && !iViewInitialised)
            {
                // The flag is set from the completion callback, not before the call.
                wvm.NavigateDownOnFirstItem(selected => iViewInitialised = true);
            }

            return view;
        }

        protected override void OnLoadInstanceState(Bundle aState)
        {
            base.OnLoadInstanceState(aState);
            // The flag is left unchanged when the bundle has no saved value.
            if (aState.ContainsKey(kViewInitialised)) iViewInitialised = aState.GetBoolean(kViewInitialised);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean(kViewInitialised, iViewInitialised);
            base.OnSaveInstanceState(outState);
        }

              
        public override void OnDestroyView ()
        {
            base.OnDestroyView ();

            var view = this.View;
            var trackListView = view.FindViewById<ListView>(Resource.Id.list);
            // Re-setting the choice mode finishes any list-driven multi-choice action mode.
            trackListView.ChoiceMode = trackListView.ChoiceMode;
        }
    }
}
