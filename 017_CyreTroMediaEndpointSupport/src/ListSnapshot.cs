/*
 * Exposes an in-memory list as a snapshot. The total is fixed at construction, and each read
 * returns a fragment holding a Skip/Take slice of the list. Reads complete synchronously through
 * the data callback; the error and modified callbacks are never invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    class ListFragment<T> : IFragment<T>
    {
        private readonly IEnumerable<T> iItems;
        private readonly uint iIndex;

        public ListFragment(uint aIndex, IEnumerable<T> aItems)
        {
            iIndex = aIndex;
            iItems = aItems;
        }

        public IEnumerable<T> Data
        {
            get
            {
                return iItems;
            }
        }

        public uint Index
        {
            get
            {
                return iIndex;
            }
        }
    }

    public class ListSnapshot<T> : ISnapshot<T>
    {
        private readonly IList<T> iList;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="aList">The list to read from</param>
        public ListSnapshot(IList<T> aList)
        {
            this.iList = aList;

            // A null list gives a total of 0.
            int count = aList != null ? aList.Count : 0;

            this.Total = (uint)count;
        }

        /// <summary>
        /// Returns the total snapshot size
        /// </summary>
        public uint Total { get; }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<T>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
        {
            // The slice is a lazy query over the live list. With 10 items, index 8 and count 5, it
            // yields items 8 and 9.
            aCallback(new ListFragment<T>(aIndex, iList.Skip((int)aIndex).Take((int)aCount)));
        }
    } 
}
