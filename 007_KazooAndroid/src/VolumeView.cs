/*
 * Registers a volume fragment tied to KazooViewModel, with all behaviour from VolumeViewBase.
 */
using Android.Runtime;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
	[Register("uk.co.peldevio.kazoo.VolumeView")]
	[MvxFragment(typeof(KazooViewModel), 0, false)]
	public class VolumeView : VolumeViewBase
	{
	}
}
