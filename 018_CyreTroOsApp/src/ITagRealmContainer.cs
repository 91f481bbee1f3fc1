namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags of containers: their id, title, description and artwork.
    /// </summary>
    public interface ITagRealmContainer : ITagRealm
    {
        ITag Id { get; }
        ITag Title { get; }
        ITag Description { get; }
        ITag Artwork { get; }
    }
}
