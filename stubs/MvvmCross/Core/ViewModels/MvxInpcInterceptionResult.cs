// Stand-in for MvvmCross.Core.ViewModels.MvxInpcInterceptionResult (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>What InterceptRaisePropertyChanged decided for one notification.</summary>
    public enum MvxInpcInterceptionResult
    {
        NotIntercepted,
        RaisePropertyChanged,
        DoNotRaisePropertyChanged
    }
}
