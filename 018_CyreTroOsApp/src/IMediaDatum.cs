using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An item of browsed media: an id, the tags that say what kind of item it is, and its
    /// metadata.
    /// </summary>
    public interface IMediaDatum : IMediaMetadata
    {
        string Id { get; }
        IEnumerable<ITag> Type { get; }
    }
}
