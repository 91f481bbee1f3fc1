/*
 * Tab-based fragment for the Tidal section, registered under a fixed Java name, with all behaviour
 * inherited.
 */
using Android.Runtime;
using Kazoo.Core;
using KazooAndroid.Base;
using MvvmCross.Droid.Shared.Attributes;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel))]
    [Register("uk.co.peldevio.kazoo.TidalView")]
    public class TidalView : SuspendableTabsFragment
    {
    }
}
