// Stand-in for MvvmCross.Core.ViewModels.IMvxAppStart (MvvmCross 5).
namespace MvvmCross.Core.ViewModels
{
    /// <summary>Shows the first screen; the host calls it once the app is set up.</summary>
    public interface IMvxAppStart
    {
        void Start(object aHint = null);
    }
}
