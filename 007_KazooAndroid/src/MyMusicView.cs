/*
 * Fragment for KazooViewModel; all of its behaviour comes from MyMusicViewBase.
 */
using Android.App;
using Android.Runtime;
using Kazoo.Core;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.MyMusicView")]
    public class MyMusicView : MyMusicViewBase
    {
    }
}
