namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// An entry of a playlist grouped by album: the playlist item and its index in the playlist.
    /// </summary>
    public interface IGroupedPlaylistItem<T>
    {
        T Item { get; }
        int Index { get; }
    }
}
