/*
 * Shows the media endpoints settings tab as a fragment tied to SettingsTabbedViewModel. After the
 * base setup it returns the binding-inflated layout directly, so all content and behaviour come
 * from that layout's bindings.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace KazooAndroid
{
    [MvxFragment(typeof(SettingsTabbedViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.SettingsMediaEndpointsTabView")]
    public class SettingsMediaEndpointsTabView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.settings_media_endpoints_tab_view, null);
        }
    }
}
