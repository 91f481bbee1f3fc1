using System.Collections;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Metadata that is filled in with Add; pairs enumerate in the order their tags were first
    /// added.
    /// </summary>
    public class MediaMetadata : IMediaMetadata
    {
        private readonly Dictionary<ITag, IMediaValue> iMetadata;

        public MediaMetadata()
        {
            iMetadata = new Dictionary<ITag, IMediaValue>();
        }

        /// <summary>
        /// A copy of the given pairs; null gives empty metadata.
        /// </summary>
        public MediaMetadata(IMediaMetadata aMetadata)
            : this()
        {
            if (aMetadata != null)
            {
                foreach (var pair in aMetadata)
                {
                    iMetadata[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Sets the tag's value, replacing any value it had.
        /// </summary>
        public void Add(ITag aTag, IMediaValue aValue)
        {
            iMetadata[aTag] = aValue;
        }

        /// <summary>
        /// Adds one string to the tag. When the tag already has a value and both it and this call
        /// allow multiple values, the string is appended to it; otherwise it replaces it.
        /// </summary>
        public void Add(ITag aTag, string aValue, bool isMultipleAllowed = true)
        {
            IMediaValue existing;
            if (isMultipleAllowed && iMetadata.TryGetValue(aTag, out existing) && (existing as MediaValue)?.IsMultipleAllowed == true)
            {
                iMetadata[aTag] = new MediaValue(existing.Values, aValue, true);
            }
            else
            {
                iMetadata[aTag] = new MediaValue(aValue, isMultipleAllowed);
            }
        }

        public IMediaValue this[ITag aTag]
        {
            get
            {
                IMediaValue value;
                if (aTag != null && iMetadata.TryGetValue(aTag, out value))
                {
                    return value;
                }
                return null;
            }
        }

        public IEnumerator<KeyValuePair<ITag, IMediaValue>> GetEnumerator()
        {
            return iMetadata.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
