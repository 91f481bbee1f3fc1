namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags of images, such as artwork.
    /// </summary>
    public interface ITagRealmImage : ITagRealm
    {
        ITag Type { get; }
        ITag Title { get; }
        ITag Codec { get; }
        ITag Width { get; }
        ITag Height { get; }
    }
}
