/*
 * Fragment tied to NowPlayingFullscreenViewModel that inflates the same volume-controls layout as
 * the footer, bound to this fragment's view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.VolumeControlFullscreenView")]
    [MvxFragment(typeof(NowPlayingFullscreenViewModel), 0, false)]
    public class VolumeControlFullscreenView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated without a root; the returned view is placed by the fragment host.
            return this.BindingInflate(Resource.Layout.nowplaying_volumecontrols2, null);
        }
    }
}
