// Stand-in for MvvmCross.Core.ViewModels.MvxDefaultViewModelLoader (MvvmCross 5).
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Builds the requested view model through the IoC container, then runs Init with the request's
    /// parameter values, ReloadState with the saved state (if any), Prepare with a typed parameter
    /// (if any) and Start.
    /// </summary>
    public class MvxDefaultViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest aRequest, IMvxBundle aSavedState)
        {
            return ReloadViewModel((IMvxViewModel)Mvx.IocConstruct(aRequest.ViewModelType), aRequest, aSavedState);
        }

        public IMvxViewModel ReloadViewModel(IMvxViewModel aViewModel, MvxViewModelRequest aRequest, IMvxBundle aSavedState)
        {
            return Run(aViewModel, aRequest, aSavedState, null);
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest aRequest, TParameter aParameter, IMvxBundle aSavedState)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(aRequest.ViewModelType);
            return Run(viewModel, aRequest, aSavedState, () => (viewModel as IMvxViewModel<TParameter>)?.Prepare(aParameter));
        }

        public IMvxViewModel ReloadViewModel<TParameter>(IMvxViewModel<TParameter> aViewModel, TParameter aParameter, MvxViewModelRequest aRequest, IMvxBundle aSavedState)
        {
            return Run(aViewModel, aRequest, aSavedState, () => aViewModel.Prepare(aParameter));
        }

        private static IMvxViewModel Run(IMvxViewModel aViewModel, MvxViewModelRequest aRequest, IMvxBundle aSavedState, System.Action aPrepare)
        {
            aViewModel.Init(new MvxBundle(aRequest.ParameterValues));
            if (aSavedState != null)
            {
                aViewModel.ReloadState(aSavedState);
            }
            aPrepare?.Invoke();
            aViewModel.Start();
            return aViewModel;
        }
    }
}
