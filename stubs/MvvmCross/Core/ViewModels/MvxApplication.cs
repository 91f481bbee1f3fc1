// Stand-in for MvvmCross.Core.ViewModels.MvxApplication (MvvmCross 5).
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>Base of the app object the host creates.</summary>
    public class MvxApplication : IMvxApplication
    {
        /// <summary>Registers the IMvxAppStart that shows TViewModel as the first screen.</summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }
}
