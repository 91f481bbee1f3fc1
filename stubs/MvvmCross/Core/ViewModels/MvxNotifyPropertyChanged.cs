// Stand-in for MvvmCross.Core.ViewModels.MvxNotifyPropertyChanged (MvvmCross 5).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged on the calling thread; a subclass may hold a notification back through
    /// InterceptRaisePropertyChanged.
    /// </summary>
    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> aProperty)
        {
            RaisePropertyChanged(this.GetPropertyNameFromExpression(aProperty));
        }

        public void RaisePropertyChanged([CallerMemberName] string aWhichProperty = "")
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(aWhichProperty));
        }

        public void RaisePropertyChanged(PropertyChangedEventArgs aChangedArgs)
        {
            if (InterceptRaisePropertyChanged(aChangedArgs) != MvxInpcInterceptionResult.DoNotRaisePropertyChanged)
            {
                PropertyChanged?.Invoke(this, aChangedArgs);
            }
        }

        /// <summary>Tells bindings that every property may have changed (an empty property name).</summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>Stores the value and raises PropertyChanged if it differs; true when it did.</summary>
        protected bool SetProperty<T>(ref T aStorage, T aValue, [CallerMemberName] string aPropertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(aStorage, aValue))
            {
                return false;
            }
            aStorage = aValue;
            RaisePropertyChanged(aPropertyName);
            return true;
        }

        protected virtual MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs aChangedArgs)
        {
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
