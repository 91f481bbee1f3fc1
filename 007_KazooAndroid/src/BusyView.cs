/*
 * Displays the BusyView layout as a fragment that is placed in the BusyView container for the
 * KazooViewModel. It has no code beyond inflation, and everything it shows comes from the layout
 * and its bindings.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using KazooAndroid.Controls;
using Kazoo.Core;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using KazooAndroid.Helpers;
using MvvmCross.Droid.Shared.Attributes;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using MvvmCross.Binding;
using KazooAndroid.ViewModels;
using MvvmCross.Platform.UI;
using MvvmCross.Platform;
using Android.Widget;
using Android.Support.Design.Widget;
using MvvmCross.Binding.Droid.Views;
using Android.App;
using android.support.v4.view;
using MvvmCross.Plugins.Messenger;
using uk.co.peldevio.kazoo;
using MvvmCross.Droid.Support.V7.AppCompat.Cirrious;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.BusyView")]
    [MvxFragment(typeof(KazooViewModel), Resource.Id.BusyView, false)]
    public class BusyView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Only the base setup matters here; its returned view is not used.
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflating through the binding context connects the layout's bindings to this
            // fragment's view model.
            View view = this.BindingInflate(Resource.Layout.BusyView, null);
            return view;
        }
    }
}
