namespace CyreTro.Os.App.Pins
{
    /// <summary>
    /// What a pin points at. ToTypeString writes the member name in lower case, and that word is
    /// the type in the pin's uri and type tag, so renaming a member changes the word.
    /// </summary>
    public enum EPinType
    {
        None,
        Album,
        Artist,
        Track,
        Playlist,
        Genre,
        Mix,
        Radio,
        Show,
        Folder,
        Internal,
        Upnp,
        InternetRadio,
        Tidal,
        Qobuz,
        CyreTroSource
    }
}
