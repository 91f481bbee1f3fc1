using System;

using CyreTro.MediaEndpoint.Support;

namespace StreamingService
{
    /// <summary>
    /// Holds the playlist checkers of the streaming services, by service id.
    /// </summary>
    public interface IMediaEndpointPlaylistManager : IDisposable
    {
        void RegisterChecker(IMediaEndpointPlaylistsChecker checker);
        void UnRegisterChecker(IMediaEndpointPlaylistsChecker checker);
    }
}
