/*
 * A playlist item for an album that adds its track count.
 */
namespace Kazoo.Core.Playlists
{
    public interface IPlaylistAlbum : IPlaylistItem
    {
        int TrackCount { get; }
    }
}
