/*
 * Navigable view model with no state or commands of its own; it only reports that it is not a root
 * view.
 */
namespace Kazoo.Core
{
    using Kazoo.Core.Models;
    using Kazoo.Core.ViewModels.Types;

    public class SearchUnavailableViewModel : NavigableViewModel<NavigationParameters>
    {
        public SearchUnavailableViewModel(IModel aModel)
            : base(aModel)
        {
        }

        public override bool IsRoot => false;
    }
}
