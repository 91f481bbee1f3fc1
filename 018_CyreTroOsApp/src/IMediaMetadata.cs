using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Tag/value pairs describing one piece of media.
    /// </summary>
    public interface IMediaMetadata : IEnumerable<KeyValuePair<ITag, IMediaValue>>
    {
        /// <summary>
        /// The value of the tag, or null when the metadata has none.
        /// </summary>
        IMediaValue this[ITag aTag] { get; }
    }
}
