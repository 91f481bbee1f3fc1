/*
 * Fragment showing an artwork grid with a header. It wires a scroll listener and a container
 * multi-select listener to the grid and lets the header button start an action mode. When the view
 * is destroyed, the grid's modal selection and any header action mode are ended.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Fragment = Android.Support.V4.App.Fragment;
using MvvmCross.Core.ViewModels;
using KazooAndroid.Controls;
using MvvmCross.Binding.Droid.Views;
using Android.Widget;
using Android.Webkit;
using Kazoo.Core.Strings;
using MvvmCross.Platform;
using Debug = System.Diagnostics.Debug;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.MyMusicArtworkView")]
    public class MyMusicArtworkView : SuspendableFragment
    {
        /// <summary>
        /// Assigned by the callback given to Helper.AttachActionModeToHeader; finished in
        /// OnDestroyView.
        /// </summary>
        private ActionMode iActionMode;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.MyMusicArtworkView, null);

            MvxGridViewWithHeader artworkGridView = view.FindViewById<MvxGridViewWithHeader>(Resource.Id.grid);

            artworkGridView.SetOnScrollListener(new PicassoOnScrollListener(artworkGridView.Context));
            MyMusicArtworkViewModel vm = (this.ViewModel as MyMusicArtworkViewModel);
            // The grid's selection and the header button both act on the same view model.
            artworkGridView.SetMultiChoiceModeListener(new ContainerMultiChoiceModeListener(this.Activity, vm));

          // The button is looked up in the grid's header view, not in the fragment's root view.
          Helper.AttachActionModeToHeader(artworkGridView.HeaderView.FindViewById<Button>(Resource.Id.button), vm, view, actionMode => iActionMode = actionMode);

            return view;
        }

        public override void OnDestroyView ()
        {
            base.OnDestroyView ();

            MvxGridViewWithHeader view = this.View.FindViewById<MvxGridViewWithHeader> (Resource.Id.grid);
            // Re-setting the current choice mode finishes the grid's own multi-choice action mode,
            // if any.
            view.ChoiceMode = view.ChoiceMode;

            // Null when the header never started an action mode.
            if (iActionMode != null) {
                iActionMode.Finish ();
            }
        }
    }
}
