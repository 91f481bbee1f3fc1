// Stand-in for MvvmCross.Core.ViewModels.MvxAppStart<TViewModel> (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>Starts the app by showing TViewModel.</summary>
    public class MvxAppStart<TViewModel> : MvxNavigatingObject, IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object aHint = null)
        {
            ShowViewModel<TViewModel>();
        }
    }
}
