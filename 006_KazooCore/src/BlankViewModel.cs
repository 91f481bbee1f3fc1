/*
 * Non-root navigation target with a parameterless constructor and no state of its own.
 */
using CyreTro.Os.App;

using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class BlankViewModel
        : NavigableViewModel<NavigationParameters>
    {
        public BlankViewModel()
        {
        }

        public override bool IsRoot
        {
            get { return false; }
        }

    }
}
