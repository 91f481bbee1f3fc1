namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags of video items; the realm has none yet.
    /// </summary>
    public interface ITagRealmVideo : ITagRealm
    {
    }
}
