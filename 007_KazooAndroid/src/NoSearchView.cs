/*
 * Fragment that only inflates and binds the NoSearchView layout.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using Fragment = Android.Support.V4.App.Fragment;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.NoSearchView")]
    public class NoSearchView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);
            // The inflated view is returned as is; all content comes from bindings in the layout.
            return this.BindingInflate(Resource.Layout.NoSearchView, null);
        }
    }
}
