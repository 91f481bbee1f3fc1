/*
 * Lets an item offer a pin command and say whether that command is shown.
 */
using MvvmCross.Core.ViewModels;

namespace Kazoo.Core
{
    public interface IPinnable
    {
        bool ShowCommandPin { get; }
        IMvxCommand CommandPin { get; }
    }
}
