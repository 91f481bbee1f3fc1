/*
 * A navigable view model with no state of its own, built on the shared model and reporting that it
 * is not a navigation root.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class NoSearchResultsViewModel : NavigableViewModel<NavigationParameters>
    {
        public NoSearchResultsViewModel(IModel aModel)
            : base(aModel)
        {

        }

        public override bool IsRoot
        {
            get
            {
                return false;
            }
        }
    }
}
