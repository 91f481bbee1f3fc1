namespace CyreTro.Os.App
{
    /// <summary>
    /// Tags that describe a pin: its uri, mode, type, title and shuffle.
    /// </summary>
    public interface ITagRealmPins : ITagRealm
    {
        ITag Uri { get; }
        ITag Mode { get; }
        ITag Type { get; }
        ITag Title { get; }
        ITag Shuffle { get; }
    }
}
