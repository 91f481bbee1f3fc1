using System;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// Finds the playlists handler, or the playlist checker, of an endpoint by its id.
    /// </summary>
    public interface IMediaEndpointPlaylistManager : IDisposable
    {
        /// <summary>
        /// True when a playlists handler is registered under this endpoint id.
        /// </summary>
        bool IsRegistered(string endpointId);
        bool IsRegistered(IProxyMediaEndpoint endpoint);
        bool IsCheckerRegistered(string endpointId);
        /// <summary>
        /// Registers the endpoint's playlists handler; false when it has none.
        /// </summary>
        bool Register(IProxyMediaEndpoint endpoint);
        void UnRegister(IProxyMediaEndpoint endpoint);
        void RegisterChecker(IMediaEndpointPlaylistsChecker checker);
        void UnRegisterChecker(IMediaEndpointPlaylistsChecker checker);
        void UnRegisterChecker(string endpointId);
        IMediaEndpointPlaylists GetHandlerFor(string endpointId);
        IMediaEndpointPlaylistsChecker GetCheckerFor(string endpointId);
    }
}
