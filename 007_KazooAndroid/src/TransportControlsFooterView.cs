/*
 * Footer fragment tied to KazooViewModel that inflates the transport-controls layout with data
 * binding, so its controls bind to the fragment's view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.TransportControlsFooterView")]
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    public class TransportControlsFooterView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // No root is passed, so the inflated view is not attached here; the returned view is
            // placed by the fragment host.
            return this.BindingInflate(Resource.Layout.nowplaying_transportcontrols, null);
        }
    }
}
