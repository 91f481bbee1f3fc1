/*
 * Declares a tabbed fragment tied to KazooViewModel and registered under a fixed Java class name;
 * all of its behaviour comes from SuspendableTabsFragment.
 */
using Android.App.Job;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Views;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel),0)]
    [Register("uk.co.peldevio.kazoo.LorvoNorView")]
    public class LorvoNorView : SuspendableTabsFragment
    {
    }
}
