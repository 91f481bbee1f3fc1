// Stand-in for MvvmCross.Core.Views.IMvxViewDispatcher (MvvmCross 5).
using MvvmCross.Core.ViewModels;

namespace MvvmCross.Core.Views
{
    /// <summary>
    /// The host's presenter as view models reach it: ShowViewModel and Close go here. The host registers it.
    /// </summary>
    public interface IMvxViewDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest aRequest);
        bool Close(IMvxViewModel aViewModel);
    }
}
