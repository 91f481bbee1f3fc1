namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The result of IMediaEndpointPlaylists: items added to a playlist.
    /// </summary>
    public interface IPlaylistAddResponse : IPlaylistResponse
    {
    }
}
