/*
 * Footer fragment tied to KazooViewModel that inflates the volume-controls layout with data
 * binding for the fragment's view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.VolumeControlFooterView")]
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    public class VolumeControlFooterView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated without a root; the returned view is placed by the fragment host.
            return this.BindingInflate(Resource.Layout.nowplaying_volumecontrols2, null);
        }
    }
}
