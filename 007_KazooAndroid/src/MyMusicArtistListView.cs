/*
 * Builds a bound artist list fragment whose list supports multi-select through a contextual action
 * mode. OnCreateView inflates the layout and adds image-aware scroll handling. It connects the
 * multi-choice listener and the header's play-all button to the view model, and the button's
 * callback stores any action mode it starts in iActionMode. OnDestroyView resets the list's choice
 * mode and finishes that action mode if one is still held.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel),0)]
    [Register("uk.co.peldevio.kazoo.MyMusicArtistListView")]
    public class MyMusicArtistListView : SuspendableFragment
    {
        /// <summary>
        /// Assigned only by the callback passed to Helper.AttachActionModeToHeader, and stays null
        /// until that callback runs.
        /// </summary>
        private ActionMode iActionMode;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.my_music_artist_list_view, null);


            var listView = view.FindViewById<MvxListViewWithHeader>(Resource.Id.artistList);
            listView.SetOnScrollListener(new Controls.PicassoOnScrollListener(listView.Context));

            // If the bound view model is not a MyMusicBiographyViewModel this is null, and that
            // null is passed to both the listener and the header helper.
            var myMusicBiographyViewModel = this.ViewModel as MyMusicBiographyViewModel;

            listView.SetMultiChoiceModeListener(new ContainerMultiChoiceModeListener(this.Activity, myMusicBiographyViewModel));
            Helper.AttachActionModeToHeader(listView.HeaderView.FindViewById<Button>(Resource.Id.heroPlayAll), myMusicBiographyViewModel, view, actionMode => iActionMode = actionMode);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            var listView = this.View.FindViewById<MvxListViewWithHeader>(Resource.Id.artistList);
            listView.ChoiceMode = listView.ChoiceMode; //reset multiselect otherwise subsequent fragment creation crashes

            // Finishing here stops a contextual action bar from outliving the list it acts on.
            if (iActionMode != null)
            {
                iActionMode.Finish();
            }
        }

    }
}
