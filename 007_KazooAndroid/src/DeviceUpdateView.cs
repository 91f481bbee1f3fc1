/*
 * Fragment, registered under a Java class name and tied to the settings tabbed view model, that
 * shows the device update screen by inflating the device_update layout with MvvmCross bindings.
 */
using KazooAndroid;
using Android.OS;
using Android.Views;
using Kazoo.Core;
using Kazoo.Core.Menu;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;

namespace KazooAndroid
{
    [global::Android.Runtime.Register("uk.co.peldevio.kazoo.DeviceUpdateView")]
    [MvxFragment(typeof(SettingsTabbedViewModel), 0)]
    public class DeviceUpdateView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view from the base call is thrown away; the fragment shows the bound layout,
            // inflated with no parent.
            base.OnCreateView(inflater, container, savedInstanceState);
           
            return this.BindingInflate(Resource.Layout.device_update, null);
        }
    }
}
