namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The result of IMediaEndpointPlaylists: items removed from a playlist.
    /// </summary>
    public interface IPlaylistRemoveResponse : IPlaylistResponse
    {
    }
}
