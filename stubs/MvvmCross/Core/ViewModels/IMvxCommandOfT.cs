// Stand-in for MvvmCross.Core.ViewModels.IMvxCommand<T> (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>A command that takes a parameter of type T.</summary>
    public interface IMvxCommand<T> : IMvxCommand
    {
    }
}
