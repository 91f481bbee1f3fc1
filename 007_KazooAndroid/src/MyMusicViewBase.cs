/*
 * Picks a list or a grid layout for a My Music browse or search fragment, based on its view model
 * and tag. It wires multi-choice listeners and scroll handling for image loading, and for the grid
 * it also adds a header action mode. A wrapped view model is unwrapped first, so the checks see
 * the inner one. When the fragment sits in the main container and the activity has a section list
 * view, the list version navigates into its first item once. A flag saved in instance state stops
 * that from repeating after recreation. OnDestroyView resets the choice state on whichever view
 * exists and finishes any open action mode.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using KazooAndroid.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace KazooAndroid
{
    public class MyMusicViewBase : SuspendableFragment
    {
        /// <summary>
        /// Bundle key under which the first-item navigation flag survives recreation.
        /// </summary>
        private const string kViewInitialised = "__ViewInitialised";

        private bool iViewInitialised;
        private ActionMode iActionMode;

        protected override void OnLoadInstanceState(Bundle aState)
        {
            base.OnLoadInstanceState(aState);

            // If the key is absent, the flag stays false, as for a fresh fragment.
            if (aState.ContainsKey(kViewInitialised))
            {
                iViewInitialised = aState.GetBoolean(kViewInitialised);
            }            
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            IModel model = Mvx.Resolve<IModel>();
            IMvxViewModel viewModel = this.ViewModel;
            if (viewModel is IWrappedMediaEndpointViewModel)
            {
                viewModel = ((IWrappedMediaEndpointViewModel)viewModel).ViewModel;
            }

            IMediaEndpointViewModel mediaEndpointVm = viewModel as IMediaEndpointViewModel;

            // The list layout is used for a list view model whose tag is not Album, Podcast, Book
            // or New. It is also used for a non-simple search view model whose tag is not Album or
            // Playlist, or whenever the metadata's tag is expandable. Every other case gets the
            // grid.
            if ((viewModel is MyMusicListViewModel && ((viewModel as MyMusicListViewModel).Tag != model.TagManager.Audio.Album
                && (viewModel as MyMusicListViewModel).Tag != model.TagManager.Audio.Podcast
                && (viewModel as MyMusicListViewModel).Tag != model.TagManager.Audio.Book
                && (viewModel as MyMusicListViewModel).Tag != model.TagManager.Browse.New))
                || (viewModel is MyMusicSearchViewModel && !((MyMusicSearchViewModel)viewModel).PresentationHintSimpleView
                && (viewModel as MyMusicSearchViewModel).Tag != model.TagManager.Audio.Album && (viewModel as MyMusicSearchViewModel).Tag != model.TagManager.Playlist.Playlist)
                || model.TagManager.IsExpandable(mediaEndpointVm.Metadata))
            {
                var view = this.BindingInflate(Resource.Layout.mymusic_list, null);
                MvxListView list = view.FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.mymusic_list);

                list.SetOnScrollListener(new PicassoOnScrollListener(list.Context));
                list.SetMultiChoiceModeListener(new ContainerMultiChoiceModeListener(this.Activity, mediaEndpointVm));

                list.Adapter = new IndexListAdapter(this.Context, (IMvxAndroidBindingContext)this.BindingContext, mediaEndpointVm);
                list.FastScrollEnabled = true;

                if (this.ContainerViewId == Resource.Id.container && Activity.FindViewById(Resource.Id.sectionListView) != null && !iViewInitialised)
                {
                    // The flag is set only when the navigation callback runs, so a view recreated
                    // before then tries again.
                    mediaEndpointVm.NavigateDownOnFirstItem((selected) =>
                    {
                        iViewInitialised = true;
                    });
                }

                return view;
            }
            else
            {
                var view = this.BindingInflate(Resource.Layout.mymusic_grid, null);
                var grid = view.FindViewById<MvvmCross.Binding.Droid.Views.MvxGridViewWithHeader>(Resource.Id.mymusic_grid);

                grid.SetOnScrollListener(new PicassoOnScrollListener(grid.Context));
                grid.SetMultiChoiceModeListener(new ContainerMultiChoiceModeListener(this.Activity, mediaEndpointVm));

                grid.FastScrollEnabled = true;

                Helper.AttachActionModeToHeader(grid.HeaderView.FindViewById<Button>(Resource.Id.play_options), mediaEndpointVm, view, (actionMode) =>
                {
                    iActionMode = actionMode;
                });

                return view;
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean(kViewInitialised, iViewInitialised);
            base.OnSaveInstanceState(outState);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            MvxListView list = this.View.FindViewById<MvxListView>(Resource.Id.mymusic_list);

            // Only one of the two views exists, depending on which branch OnCreateView took.
            if (list != null)
            {
                list.ChoiceMode = list.ChoiceMode;
            }

            var grid = this.View.FindViewById<MvxGridViewWithHeader>(Resource.Id.mymusic_grid);

            if (grid != null)
            {
                grid.ChoiceMode = grid.ChoiceMode;
            }

            if (iActionMode != null)
            {
                iActionMode.Finish();
            }
        }
    }
}
