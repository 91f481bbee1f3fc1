namespace CyreTro.Os.App
{
    /// <summary>
    /// The tag vocabulary: one object per realm, and every tag by its id.
    /// </summary>
    public interface ITagManager
    {
        ITagRealmSystem System { get; }
        ITagRealmGlobal Global { get; }
        ITagRealmAudio Audio { get; }
        ITagRealmImage Image { get; }
        ITagRealmPlaylist Playlist { get; }
        ITagRealmContainer Container { get; }
        ITagRealmRadio Radio { get; }
        ITagRealmBrowse Browse { get; }
        ITagRealmPins Pins { get; }

        /// <summary>
        /// Throws KeyNotFoundException for an id no realm registered.
        /// </summary>
        ITag this[uint aId] { get; }

        ITagRealm this[TagRealm aRealm] { get; }
    }
}
