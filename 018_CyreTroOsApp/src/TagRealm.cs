namespace CyreTro.Os.App
{
    /// <summary>
    /// The realms a tag can belong to; TagManager holds one realm object for each.
    /// </summary>
    public enum TagRealm
    {
        System,
        Global,
        Audio,
        Video,
        Image,
        Playlist,
        Container,
        Radio,
        Browse,
        Pins
    }
}
