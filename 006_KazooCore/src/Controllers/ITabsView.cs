/*
 * Internal contract for a tabbed view. It creates its tabs, decides which loaded tabs to show,
 * receives tabs and a loading flag through setters, and is told when loading completes.
 */
using System.Collections.Generic;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using System.Reactive.Linq;

namespace Kazoo.Core.Controllers
{
    interface ITabsView
    {
        IEnumerable<ITabViewModel> CreateTabs();
        bool ShouldShowLoadedTab(ITabViewModel aTab);
        IEnumerable<ITabViewModel> Tabs { set; }
        bool Loading { set; }
        void LoadCompleted();
    }
}
