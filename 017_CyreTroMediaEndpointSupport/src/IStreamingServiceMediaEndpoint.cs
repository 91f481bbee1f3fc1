using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The media endpoint of a streaming service, as its factory makes it. It may also offer
    /// IMediaEndpointFavourites and IMediaEndpointPlaylists.
    /// </summary>
    public interface IStreamingServiceMediaEndpoint : IProxyMediaEndpoint
    {
    }
}
