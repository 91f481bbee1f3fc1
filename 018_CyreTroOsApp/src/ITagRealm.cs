namespace CyreTro.Os.App
{
    /// <summary>
    /// The tags of one realm, found by their full names.
    /// </summary>
    public interface ITagRealm
    {
        /// <summary>
        /// The tag with this full name (for example "audio.title"), or null when the realm has
        /// none. A realm built over the global realm also finds the global tags.
        /// </summary>
        ITag this[string aFullName] { get; }
    }
}
