// Stand-in for MvvmCross.Core.ViewModels.MvxCommand (MvvmCross 5).
using System;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>A command without a parameter.</summary>
    public class MvxCommand : MvxCommand<object>
    {
        public MvxCommand(Action aExecute, Func<bool> aCanExecute = null)
            : base(p => aExecute(), aCanExecute == null ? null : p => aCanExecute())
        {
        }
    }
}
