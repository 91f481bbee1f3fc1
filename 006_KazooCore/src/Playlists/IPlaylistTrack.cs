namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// A track row under an album header of a playlist.
    /// </summary>
    public interface IPlaylistTrack : IPlaylistItem
    {
    }
}
