namespace CyreTro.Os.App
{
    /// <summary>
    /// System tags.
    /// </summary>
    public interface ITagRealmSystem : ITagRealm
    {
        ITag Realm { get; }
        ITag Folder { get; }
    }
}
