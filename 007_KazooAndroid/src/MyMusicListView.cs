/*
 * Fragment for the My Music list. It inflates the bound my_music_list layout and overrides the
 * suspend and resume hooks with empty bodies, so nothing runs on those transitions. It exposes its
 * view model typed as MyMusicListViewModel.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Kazoo.Core;
using Android.Runtime;
using CyreTro.Os.App;

namespace KazooAndroid
{

    [MvxFragment(typeof(KazooViewModel), 0, false)]
    [Register("uk.co.peldevio.kazoo.MyMusicListView")]
    public class MyMusicListView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.my_music_list, null);
        }

        protected override void OnSuspendViewModel()
        {
            
        }

        protected override void OnResumeViewModel()
        {
            
        }

        /// <summary>
        /// Returns null when the bound view model is of any other type.
        /// </summary>
        public MyMusicListViewModel MyMusicListViewModel
        {
            get { return ViewModel as MyMusicListViewModel;  }
        }
    }
}
