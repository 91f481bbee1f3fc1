/*
 * Registers a volume fragment under a Java class name for NowPlayingFullscreenViewModel, with all
 * behaviour from VolumeViewBase.
 */
using Android.Runtime;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
	[Register("uk.co.peldevio.kazoo.VolumeFullscreenView")]
    [MvxFragment(typeof(NowPlayingFullscreenViewModel), 0, false)]
    public class VolumeFullscreenView : VolumeViewBase
    {
	}
}
