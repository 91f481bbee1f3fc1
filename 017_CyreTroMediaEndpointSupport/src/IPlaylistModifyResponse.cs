namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The result of IMediaEndpointPlaylists: a playlist's details changed.
    /// </summary>
    public interface IPlaylistModifyResponse : IPlaylistResponse
    {
    }
}
