namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// An entry of a group of more than one, under the group's head.
    /// </summary>
    public interface IGroupedPlaylistChildItem<T> : IGroupedPlaylistItem<T>
    {
        IGroupedPlaylistParentItem<T> Parent { get; }
    }
}
