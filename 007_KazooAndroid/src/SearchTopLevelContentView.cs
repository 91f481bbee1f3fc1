/*
 * Fragment that reuses MyMusicViewBase with SearchTopLevelContentViewModel as its view model type.
 * That view model wraps an IMediaEndpointViewModel under its own Java class name.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.SearchTopLevelContentView")]
    [MvxFragment(typeof(KazooViewModel), 0, false, 
        ViewModelType = typeof (SearchTopLevelContentViewModel))]
    public class SearchTopLevelContentView : MyMusicViewBase
    {
    }

    [Register("uk.co.peldevio.kazoo.SearchTopLevelContentViewModel")]
    public class SearchTopLevelContentViewModel : WrappedMediaEndpointViewModel
    {
        /// <summary>
        /// Passes the wrapped model straight to the base.
        /// </summary>
        public SearchTopLevelContentViewModel(IMediaEndpointViewModel aModel): base(aModel)
        {
        }
    }
}
