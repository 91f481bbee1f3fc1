/*
 * Registers a tabs fragment under a Java class name, tied to KazooViewModel, adding nothing to its
 * base.
 */
using Android.Runtime;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.MyMusicSearchTabbedView")]
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    public class MyMusicSearchTabbedView : SuspendableTabsFragment
    {
    }
}
