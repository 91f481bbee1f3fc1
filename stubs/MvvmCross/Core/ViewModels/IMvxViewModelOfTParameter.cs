// Stand-in for MvvmCross.Core.ViewModels.IMvxViewModel<TParameter> (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>A view model that takes a typed parameter, handed to Prepare when it is loaded.</summary>
    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter aParameter);
    }
}
