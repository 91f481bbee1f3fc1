/*
 * Fragment showing a grid of composers with a header, typed against MyMusicBiographyViewModel. It
 * attaches a scroll listener and a container multi-select listener to the grid and lets the header
 * button start an action mode. OnDestroyView ends both kinds of action mode.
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
    [Register("uk.co.peldevio.kazoo.MyMusicComposerView")]
    public class MyMusicComposerView : SuspendableFragment
    {
        /// <summary>
        /// Stored by the header callback so it can be finished in OnDestroyView.
        /// </summary>
        private ActionMode iActionMode;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.MyMusicComposerView, null);

            MvxGridViewWithHeader artistGridView = view.FindViewById<MvxGridViewWithHeader>(Resource.Id.grid);

            artistGridView.SetOnScrollListener(new PicassoOnScrollListener(artistGridView.Context));
            var vm = this.ViewModel as MyMusicBiographyViewModel;
            // The same view model instance drives both the grid selection and the header action
            // mode.
            artistGridView.SetMultiChoiceModeListener(new ContainerMultiChoiceModeListener(this.Activity, vm));

            Helper.AttachActionModeToHeader(artistGridView.HeaderView.FindViewById<Button>(Resource.Id.button), vm, view, (actionMode) => iActionMode = actionMode);

            return view;
        }

        public override void OnDestroyView ()
        {
            base.OnDestroyView ();

            MvxGridViewWithHeader view = this.View.FindViewById<MvxGridViewWithHeader> (Resource.Id.grid);
            // Assigning the existing choice mode back finishes the grid's active multi-choice
            // action mode.
            view.ChoiceMode = view.ChoiceMode;

            // Null when the header button never opened an action mode.
            if (iActionMode != null) {
                iActionMode.Finish ();
            }
        }
    }
}
