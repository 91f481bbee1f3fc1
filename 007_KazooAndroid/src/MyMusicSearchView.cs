/*
 * Fragment that inflates the my-music search layout with data binding and exposes its view model
 * typed as MyMusicSearchViewModel.
 */
using Android.Runtime;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using Android.OS;
using Android.Views;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.MyMusicSearchView")]
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    public class MyMusicSearchView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.search_my_music, null);
            return view;
        }

        /// <summary>
        /// The suspend and resume hooks are given empty bodies, so this fragment runs no view-model
        /// code of its own at those points.
        /// </summary>
        protected override void OnSuspendViewModel()
        {
        }

        protected override void OnResumeViewModel()
        {
        }

        /// <summary>
        /// Null when the bound view model is of another type.
        /// </summary>
        public MyMusicSearchViewModel MyMusicSearchViewModel
        {
            get
            {
                return this.ViewModel as MyMusicSearchViewModel;
            }
        }
    }
}
