/*
 * Immutable fragment that pairs a start index with the items read from that position.
 */
using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
    public class Fragment<T> : IFragment<T>
    {
        public Fragment(uint aIndex, IEnumerable<T> aData)
        {
            Index = aIndex;
            Data = aData;
        }

        public uint Index { get; }

        public IEnumerable<T> Data { get; }
    }
}
