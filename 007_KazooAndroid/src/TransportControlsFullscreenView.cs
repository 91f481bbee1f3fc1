/*
 * Fragment for the full-screen now-playing activity, tied to NowPlayingFullscreenViewModel, that
 * inflates the full-screen transport-controls layout with data binding.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.TransportControlsFullscreenView")]
    [MvxFragment(typeof(NowPlayingFullscreenViewModel), 0, false)]
    public class TransportControlsFullscreenView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated without a root; the returned view is placed by the fragment host.
            return this.BindingInflate(Resource.Layout.nowplaying_fullscreen_transportcontrols, null);
        }
    }
}
