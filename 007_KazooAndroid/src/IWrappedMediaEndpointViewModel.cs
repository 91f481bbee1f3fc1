using Kazoo.Core;
using Kazoo.Core.ViewModels.Types;

namespace KazooAndroid
{
    /// <summary>
    /// A view model that stands for a media endpoint view model (see WrappedMediaEndpointViewModel).
    /// Its fragment suspends and resumes it, and so the view model it stands for.
    /// </summary>
    public interface IWrappedMediaEndpointViewModel : ISuspendableViewModel
    {
        IMediaEndpointViewModel ViewModel { get; }
    }
}
