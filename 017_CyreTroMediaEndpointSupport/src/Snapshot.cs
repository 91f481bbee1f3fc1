using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Provides an ISnapshot interface around a read function.
    /// Easy way to implement an ISnapshot while relying on something else to populate the results
    /// </summary>
    /// <typeparam name="TSource">The type of snapshot being read from</typeparam>
    /// <typeparam name="TDest">The type of the snapshot information</typeparam>
    public class Snapshot<TSource, TDest> : ISnapshot<TDest>
    {
        private Action<uint, uint, CancellationToken, Action<IFragment<TDest>>, Action<Exception>, Action> iReadFunction;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="aTotal">The total snapshot size</param>
        /// <param name="aReadFunction">The function called when doing the read</param>
        public Snapshot(uint aTotal, Action<uint, uint, CancellationToken, Action<IFragment<TDest>>, Action<Exception>, Action> aReadFunction)
        {
            this.Total = aTotal;
            this.iReadFunction = aReadFunction;
        }

        /// <summary>
        /// Returns the total snapshot size
        /// </summary>
        public uint Total { get; }

        /// <summary>
        /// Returns the snapshot alpha index
        /// </summary>
        public IEnumerable<uint> Alpha => null;

        /// <summary>
        /// Initiates a read on the underlying data
        /// </summary>
        /// <param name="aIndex">The start index</param>
        /// <param name="aCount">The number of required items</param>
        /// <param name="aCancellationToken">A cancellation token to stop the read</param>
        /// <param name="aCallback">A callback to call when data is available</param>
        /// <param name="aErrorCallback">A callback to notify of read errors</param>
        /// <param name="aModifiedCallback">A callback to notify if the requested read is no longer accurate</param>
        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
        {
            this.iReadFunction(aIndex, aCount, aCancellationToken, aCallback, aErrorCallback, aModifiedCallback);
        }
    }

    /// <summary>
    /// Provides an ISnapshot interface around a list
    /// Easy way to implement an snapshot from an existing collection
    /// </summary>
    /// <typeparam name="TSource">The type of snapshot being read from</typeparam>
    /// <typeparam name="TDest">The type of the snapshot information</typeparam>
    public class ListSnapshot<TSource, TDest> : ISnapshot<TDest>
    {
        private readonly IList<TSource> iList;
        private readonly Func<TSource, TDest> iCastFn;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="aList">The list representation of the source</param>
        /// <param name="aCastFn">A function to cast the given source to the destination type</param>
        public ListSnapshot(IList<TSource> aList, Func<TSource, TDest> aCastFn)
        {
            this.iList = aList;
            this.iCastFn = aCastFn;

            // A null list gives a total of zero, but Read still assumes a list is present.
            int count = aList != null ? aList.Count : 0;

            this.Total = (uint)count;
        }

        /// <summary>
        /// Returns the total snapshot size
        /// </summary>
        public uint Total { get; }

        /// <summary>
        /// Returns the snapshot eTag value
        /// </summary>
        public string ETag { get; }

        /// <summary>
        /// Returns the snapshot alpha index
        /// </summary>
        public IEnumerable<uint> Alpha => null;

        /// <summary>
        /// Initiates a read on the underlying data
        /// </summary>
        /// <param name="aIndex">The start index</param>
        /// <param name="aCount">The number of required items</param>
        /// <param name="aCancellationToken">A cancellation token to stop the read</param>
        /// <param name="aCallback">A callback to call when data is available</param>
        /// <param name="aErrorCallback">A callback to notify of read errors</param>
        /// <param name="aModifiedCallback">A callback to notify if the requested read is no longer accurate</param>
        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback)
        {
            // Skip and Take clamp at the end of the list, so reads past the end give short or
            // empty fragments; items are converted lazily when enumerated.
            aCallback((new Fragment<TDest>(aIndex, this.iList.Skip((int)aIndex).Take((int)aCount).Select(item => this.iCastFn(item)))));
        }
    }

    public class SnapshotModifiedException : Exception
    {
        public SnapshotModifiedException()
        {

        }
    }
}
