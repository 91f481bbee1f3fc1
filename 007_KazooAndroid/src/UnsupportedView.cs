/*
 * Fragment that tells the user a service needs newer firmware, filling a formatted string from its
 * view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Widget;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.UnsupportedView")]
    public class UnsupportedView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.UnsupportedView, null);
            var vm = this.ViewModel as UnsupportedViewModel;
            // The view model must be an UnsupportedViewModel. Its service name and firmware fill
            // the two placeholders of the localized message.
            view.FindViewById<TextView>(Resource.Id.textView).Text = string.Format(Resources.GetString(Resource.String.x_only_supported_with_firmware_y_or_later), vm.ServiceName, vm.SupportedFirmware);

            return view;
        }
    }
}
