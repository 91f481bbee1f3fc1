/*
 * Registers a tabs fragment under a Java class name, tied to KazooViewModel, with no added
 * behaviour.
 */
using Android.Runtime;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.MyMusicTabbedView")]
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    public class MyMusicTabbedView : SuspendableTabsFragment
    {
    }
}
