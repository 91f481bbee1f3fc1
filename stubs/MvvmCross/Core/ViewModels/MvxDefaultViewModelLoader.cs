// Stand-in for MvvmCross.Core.ViewModels.MvxDefaultViewModelLoader (MvvmCross 5).
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Builds the requested view model through the IoC container, then runs Init with the request's
    /// parameter values, ReloadState with the saved state (if any) and Start.
    /// </summary>
    public class MvxDefaultViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest aRequest, IMvxBundle aSavedState)
        {
            return ReloadViewModel((IMvxViewModel)Mvx.IocConstruct(aRequest.ViewModelType), aRequest, aSavedState);
        }

        public IMvxViewModel ReloadViewModel(IMvxViewModel aViewModel, MvxViewModelRequest aRequest, IMvxBundle aSavedState)
        {
            aViewModel.Init(new MvxBundle(aRequest.ParameterValues));
            if (aSavedState != null)
            {
                aViewModel.ReloadState(aSavedState);
            }
            aViewModel.Start();
            return aViewModel;
        }
    }
}
