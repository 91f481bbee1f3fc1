/*
 * View model that INavigationController can show: it carries its parameters, says whether it is a
 * root, and can be initialised and closed.
 */
using Kazoo.Core.Models;
using MvvmCross.Core.ViewModels;

namespace Kazoo.Core.ViewModels.Types
{
    public interface INavigableViewModel : IMvxViewModel
    {
        void Close();
        void Initialise();
        INavigationParameters Parameters { get; set; }
        bool IsRoot { get; }
    }
}
