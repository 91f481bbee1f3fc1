using System.Collections.Generic;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// The head of a group: its first entry, and the group's entries when it has more than one.
    /// </summary>
    public interface IGroupedPlaylistParentItem<T> : IGroupedPlaylistItem<T>
    {
        IEnumerable<IGroupedPlaylistChildItem<T>> Children { get; }
    }
}
