/*
 * Displays the privacy tab of the settings screen by inflating the PrivacyTabView layout through
 * the binding context. Unlike the neighbouring simple fragments, it is registered for the
 * SettingsTabbedViewModel and placed in its SettingsPrivacyTabView container.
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
	[Register("uk.co.peldevio.kazoo.SettingsPrivacyTabView")]
    [MvxFragment(typeof(SettingsTabbedViewModel), Resource.Id.SettingsPrivacyTabView, false)]
    public class SettingsPrivacyTabView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base setup runs first; the view it returns is not used.
            base.OnCreateView(inflater, container, savedInstanceState);
            // Binding inflation connects the layout's bindings to this fragment's view model.
            View view = this.BindingInflate(Resource.Layout.PrivacyTabView, null);
            return view;
        }
    }
}
