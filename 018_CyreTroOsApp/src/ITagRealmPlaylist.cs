/*
 * Names playlist tags: fields of a playlist and its items, followed by AddTo, RemoveFrom and
 * Delete, which name edits rather than stored fields.
 */
namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags of playlists, their items and the edits on them.
    /// </summary>
    public interface ITagRealmPlaylist : ITagRealm
    {
        ITag Playlist { get; }
        ITag PlaylistType { get; }
        ITag PlaylistTitle { get; }
        ITag Artist { get; }
        ITag Title { get; }
        ITag Duration { get; }
        ITag Uri { get; }
        ITag LastModified { get; }
        ITag Version { get; }
        ITag Created { get; }
        ITag Track { get; }
        ITag Tracks { get; }
        ITag Index { get; }
        ITag PlaylistCategory { get; }
        ITag AddTo { get; }
        ITag RemoveFrom { get; }
        ITag Delete { get; }
    }
}
