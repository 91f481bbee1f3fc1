namespace CyreTro.Os.App
{
    /// <summary>
    /// One named field of media metadata. Each tag is a single shared instance, so tags are
    /// compared by reference; the id is what travels in serialised data.
    /// </summary>
    public interface ITag
    {
        uint Id { get; }

        /// <summary>
        /// The name as the realm declares it, such as "album.title".
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The name qualified by its realm, such as "audio.album.title".
        /// </summary>
        string FullName { get; }

        bool IsNumeric { get; }

        /// <summary>
        /// True for names that may start with an article ("The ..."), which sorting may skip.
        /// </summary>
        bool IsArticled { get; }
    }
}
