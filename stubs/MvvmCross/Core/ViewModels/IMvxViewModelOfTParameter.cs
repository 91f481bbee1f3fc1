// Stand-in for MvvmCross.Core.ViewModels.IMvxViewModel<TParameter> (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>A view model that takes a typed parameter (named by the loaders' reload overloads).</summary>
    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
    }
}
