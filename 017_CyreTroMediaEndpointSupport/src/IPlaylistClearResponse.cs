namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The result of IMediaEndpointPlaylists: a playlist emptied.
    /// </summary>
    public interface IPlaylistClearResponse : IPlaylistResponse
    {
    }
}
