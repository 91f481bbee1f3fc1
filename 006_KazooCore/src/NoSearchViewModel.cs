/*
 * Adds nothing to its navigable base except marking itself as not a navigation root; the
 * constructor only passes the model on.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class NoSearchViewModel : NavigableViewModel<NavigationParameters>
    {
        public NoSearchViewModel(IModel aModel)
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
