/*
 * Search result tab that adds a simple-view presentation hint.
 */
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core.ViewModels.Types
{
    public interface ISearchTabViewModel : IMediaEndpointTabViewModel
    {
        bool PresentationHintSimpleView { get; }
    }
}
