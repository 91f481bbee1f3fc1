/*
 * Declares the My Music top-level content fragment, which adds nothing to MyMusicViewBase but is
 * registered under a Java name and bound to its own view model type, and that view model, which
 * only passes an existing media endpoint view model to WrappedMediaEndpointViewModel.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using CyreTro.Os.App;
using Kazoo.Core;
using Kazoo.Core.Playlists;
using Kazoo.Core.ViewModels.Types;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0, false, ViewModelType = typeof(MyMusicListTopLevelContentViewModel))]
    [Register("uk.co.peldevio.kazoo.MyMusicListTopLevelContentView")]
    public class MyMusicListTopLevelContentView : MyMusicViewBase
    {
    }

    [Register("uk.co.peldevio.kazoo.MyMusicListTopLevelContentViewModel")]
    public class MyMusicListTopLevelContentViewModel : WrappedMediaEndpointViewModel
    {
        public MyMusicListTopLevelContentViewModel(IMediaEndpointViewModel aModel) 
            : base(aModel)
        {
        }
    }
}
