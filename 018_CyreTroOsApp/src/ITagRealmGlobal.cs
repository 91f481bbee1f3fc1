namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags shared by the media realms.
    /// </summary>
    public interface ITagRealmGlobal : ITagRealm
    {
        ITag Hash { get; }
    }
}
