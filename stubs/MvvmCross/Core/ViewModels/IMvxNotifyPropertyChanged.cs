// Stand-in for MvvmCross.Core.ViewModels.IMvxNotifyPropertyChanged (MvvmCross 5).
using System.ComponentModel;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>An object that tells bindings when its properties change.</summary>
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
    {
    }
}
