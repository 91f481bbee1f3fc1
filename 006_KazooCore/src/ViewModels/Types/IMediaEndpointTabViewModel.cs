/*
 * Navigable tab that shows one tag's content, with an empty flag and an item count.
 */
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core.ViewModels.Types
{
    public interface IMediaEndpointTabViewModel : ITabViewModel, INavigableViewModel
    {
        ITag Tag { get; }
        bool IsEmpty { get; }
        int Count { get; }
    }
}
