/*
 * Pairs an index with a run of items, the form that snapshot read callbacks receive. Both are
 * fixed at construction, and the sequence is stored by reference as given.
 */
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public class WatchableFragment<T> : IWatchableFragment<T>
    {
        private readonly uint iIndex;
        private readonly IEnumerable<T> iData;

        public WatchableFragment(uint aIndex, IEnumerable<T> aData)
        {
            iIndex = aIndex;
            iData = aData;
        }

        public uint Index
        {
            get { return iIndex; }
        }

        public IEnumerable<T> Data
        {
            get { return iData; }
        }
    }
}
