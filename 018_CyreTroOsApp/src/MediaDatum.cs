/*
 * Adds a fixed id and a list of type tags to MediaMetadata; a datum created without tags gets an
 * empty type list.
 */
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public class MediaDatum : MediaMetadata, IMediaDatum
    {
        public MediaDatum(string aId, params ITag[] aType)
        {
            Id = aId;
            Type = aType;
        }

        /// <summary>
        /// Starts with a copy of the given metadata.
        /// </summary>
        public MediaDatum(IMediaMetadata aMetadata, string aId, params ITag[] aType)
            : base(aMetadata)
        {
            Id = aId;
            Type = aType;
        }

        public string Id { get; }

        public IEnumerable<ITag> Type { get; }
    }
}
