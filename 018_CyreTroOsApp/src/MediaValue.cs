using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An immutable tag value. IsMultipleAllowed says whether a later MediaMetadata.Add of the
    /// same tag appends to this value (true) or replaces it (false).
    /// </summary>
    public class MediaValue : IMediaValue
    {
        private readonly List<string> iValues;

        public MediaValue(string aValue)
            : this(aValue, true)
        {
        }

        public MediaValue(string aValue, bool aIsMultipleAllowed)
        {
            iValues = new List<string> { aValue };
            IsMultipleAllowed = aIsMultipleAllowed;
        }

        public MediaValue(IEnumerable<string> aValues)
            : this(aValues, null, true)
        {
        }

        /// <summary>
        /// The given values, followed by aValue unless it is null.
        /// </summary>
        public MediaValue(IEnumerable<string> aValues, string aValue, bool aIsMultipleAllowed)
        {
            iValues = new List<string>(aValues);
            if (aValue != null)
            {
                iValues.Add(aValue);
            }
            IsMultipleAllowed = aIsMultipleAllowed;
        }

        public string Value
        {
            get
            {
                return iValues.Count > 0 ? iValues[0] : null;
            }
        }

        public IEnumerable<string> Values
        {
            get
            {
                return iValues;
            }
        }

        public bool IsMultipleAllowed { get; }
    }
}
