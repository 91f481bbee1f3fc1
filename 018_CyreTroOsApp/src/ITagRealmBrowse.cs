/*
 * Names browse tags, each an ITag: the first sixteen, from New to Favourites, name catalogue
 * sections, and the last four, Id, Key, Link and Hint, stand apart from them.
 */
namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags of catalogue sections and of browse navigation.
    /// </summary>
    public interface ITagRealmBrowse : ITagRealm
    {
        ITag New { get; }
        ITag Rising { get; }
        ITag Featured { get; }
        ITag Purchased { get; }
        ITag Sortable { get; }
        ITag Genres { get; }
        ITag Artists { get; }
        ITag UserContent { get; }
        ITag Playlists { get; }
        ITag Popular { get; }
        ITag Press { get; }
        ITag BestSellers { get; }
        ITag TopAlbums { get; }
        ITag Trending { get; }
        ITag EditorPicks { get; }
        ITag Favourites { get; }
        ITag Id { get; }
        ITag Key { get; }
        ITag Link { get; }
        ITag Hint { get; }
    }
}
