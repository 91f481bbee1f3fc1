namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// A track of a playlist that forms a group of its own, shown without an album header.
    /// </summary>
    public interface IPlaylistSingleTrack : IPlaylistItem
    {
    }
}
