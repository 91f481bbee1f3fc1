/*
 * Displays the error layout for a failed service and fills its heading from a localised template
 * that names the service. All other content on the screen comes from the layout's bindings.
 */
using System;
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
using AlertDialog = Android.App.AlertDialog;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.ErrorView")]
	[MvxFragment(typeof(KazooViewModel), Resource.Id.ErrorView, false)]
    public class ErrorView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.ErrorView, null);

            // The heading line below expects an ErrorViewModel and reads its ServiceName.
            ErrorViewModel vm = ViewModel as ErrorViewModel;
            // The template's placeholder receives ServiceName. The text is set once here, so a
            // later change to ServiceName does not update the heading.
            view.FindViewById<TextView>(Resource.Id.Name).Text = string.Format(Resources.GetString(Resource.String.RetryHeading), vm.ServiceName);
            return view;
        }
    }
}
