using Kazoo.Core;

namespace KazooAndroid
{
    /// <summary>
    /// A view model that stands for a media endpoint view model (see WrappedMediaEndpointViewModel).
    /// </summary>
    public interface IWrappedMediaEndpointViewModel
    {
        IMediaEndpointViewModel ViewModel { get; }
    }
}
