// Stand-in for MvvmCross.Core.ViewModels.MvxWrappingCommand (MvvmCross 5).
using System;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>A command that runs (and asks CanExecute of) the wrapped command with a fixed parameter, whatever it is given.</summary>
    public class MvxWrappingCommand : ICommand
    {
        private readonly ICommand iWrapped;
        private readonly object iParameter;

        public MvxWrappingCommand(ICommand aWrapped, object aParameter)
        {
            iWrapped = aWrapped;
            iParameter = aParameter;
        }

        public event EventHandler CanExecuteChanged
        {
            add => iWrapped.CanExecuteChanged += value;
            remove => iWrapped.CanExecuteChanged -= value;
        }

        public bool CanExecute(object aIgnored) => iWrapped.CanExecute(iParameter);
        public void Execute(object aIgnored) => iWrapped.Execute(iParameter);
    }
}
