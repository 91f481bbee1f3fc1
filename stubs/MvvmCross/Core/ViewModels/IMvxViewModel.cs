// Stand-in for MvvmCross.Core.ViewModels.IMvxViewModel (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// A view model as the loader drives it: Init with the request's values, ReloadState with saved
    /// state (if any), then Start.
    /// </summary>
    public interface IMvxViewModel
    {
        void Init(IMvxBundle aParameters);
        void ReloadState(IMvxBundle aState);
        void Start();
        void SaveState(IMvxBundle aState);
    }
}
