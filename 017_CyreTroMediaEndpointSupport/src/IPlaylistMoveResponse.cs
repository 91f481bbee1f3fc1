namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The result of IMediaEndpointPlaylists: items moved within a playlist.
    /// </summary>
    public interface IPlaylistMoveResponse : IPlaylistResponse
    {
    }
}
