// Stand-in for MvvmCross.Core.ViewModels.IMvxViewModelLoader (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>Builds (or re-runs) the view model a request asks for.</summary>
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest aRequest, IMvxBundle aSavedState);
        IMvxViewModel ReloadViewModel(IMvxViewModel aViewModel, MvxViewModelRequest aRequest, IMvxBundle aSavedState);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest aRequest, TParameter aParameter, IMvxBundle aSavedState);
        IMvxViewModel ReloadViewModel<TParameter>(IMvxViewModel<TParameter> aViewModel, TParameter aParameter, MvxViewModelRequest aRequest, IMvxBundle aSavedState);
    }
}
