/*
 * Lets a view model be suspended and resumed and report whether it is suspended.
 */
namespace Kazoo.Core.ViewModels.Types
{
    public interface ISuspendableViewModel
    {
        void Suspend();
        void Resume();
        bool IsSuspended { get; }
    }
}
