// Stand-in for MvvmCross.Core.ViewModels.IMvxCommand (MvvmCross 5).
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>A command whose owner says when CanExecute may have changed.</summary>
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
