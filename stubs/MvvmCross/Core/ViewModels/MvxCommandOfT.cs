// Stand-in for MvvmCross.Core.ViewModels.MvxCommand<T> (MvvmCross 5).
using System;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Runs its action with the parameter (default(T) when it is not a T) if CanExecute allows it;
    /// with no canExecute it can always run.
    /// </summary>
    public class MvxCommand<T> : IMvxCommand<T>
    {
        private readonly Action<T> iExecute;
        private readonly Func<T, bool> iCanExecute;

        public MvxCommand(Action<T> aExecute, Func<T, bool> aCanExecute = null)
        {
            iExecute = aExecute;
            iCanExecute = aCanExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object aParameter)
        {
            return iCanExecute == null || iCanExecute(Parameter(aParameter));
        }

        public void Execute(object aParameter)
        {
            if (CanExecute(aParameter))
            {
                iExecute(Parameter(aParameter));
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private static T Parameter(object aParameter)
        {
            return aParameter is T value ? value : default(T);
        }
    }
}
