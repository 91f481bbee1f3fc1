/*
 * Fragment that inflates the bound playlists-list layout, with view model suspend and resume hooks
 * that do nothing.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Fragment = Android.Support.V4.App.Fragment;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.MyPlaylistsListView")]
    public class MyPlaylistsListView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.MyPlaylistsListView, null);
        }

        /// <summary>
        /// Empty overrides, so the base implementation of suspend and resume is not called for this
        /// fragment.
        /// </summary>
        protected override void OnSuspendViewModel()
        {
        }

        protected override void OnResumeViewModel()
        {
        }
    }
}
