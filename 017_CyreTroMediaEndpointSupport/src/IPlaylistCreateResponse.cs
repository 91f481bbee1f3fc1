namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The result of IMediaEndpointPlaylists: a playlist made.
    /// </summary>
    public interface IPlaylistCreateResponse : IPlaylistResponse
    {
    }
}
