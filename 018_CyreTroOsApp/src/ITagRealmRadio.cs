namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags of radio stations and shows.
    /// </summary>
    public interface ITagRealmRadio : ITagRealm
    {
        ITag Host { get; }
        ITag Schedule { get; }
        ITag Slogan { get; }
        ITag Network { get; }
        ITag Show { get; }
        ITag Station { get; }
    }
}
