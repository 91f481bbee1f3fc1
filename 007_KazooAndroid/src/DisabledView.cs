/*
 * Shows a bound fragment telling the user that no room could be connected, with the service name
 * from its view model filled into the message.
 */
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Views;
using Android.Widget;
using Kazoo.Core;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    [Android.Runtime.Register("uk.co.peldevio.kazoo.DisabledView")]
    public class DisabledView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var settingsView = this.BindingInflate(Resource.Layout.DisabledView, null);
            var vm = ViewModel as DisabledViewModel;
            // The service name is the only argument given to the localized format, so ViewModel
            // must be a DisabledViewModel here or vm is null.
            settingsView.FindViewById<TextView>(Resource.Id.DisabledTextView).Text = string.Format(Resources.GetString(Resource.String.unable_to_connect_to_a_room_x_format), vm.ServiceName);
            return settingsView;
        }
    }
}
