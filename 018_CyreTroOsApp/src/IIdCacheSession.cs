using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// One source's view of an IIdCache. Disposing it drops the source's records from the cache.
    /// </summary>
    public interface IIdCacheSession<T> : IDisposable
    {
        /// <summary>
        /// The records for the ids, in the order asked for; ids not cached are fetched from the
        /// source in one read. An id the source does not return is left out.
        /// </summary>
        Task<IEnumerable<IIdCacheEntry<T>>> Entries(IEnumerable<uint> aIds);

        /// <summary>
        /// Tells the cache which ids the source still holds; cached records for any other id are
        /// dropped.
        /// </summary>
        void SetValid(IList<uint> aValid);
    }
}
