using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A cache of records, read by id, shared by many sources up to a maximum number of records.
    /// </summary>
    public interface IIdCache<T>
    {
        /// <summary>
        /// Starts a session for the source named aId; aFetch reads the records for ids the cache
        /// does not hold.
        /// </summary>
        IIdCacheSession<T> CreateSession(string aId, Func<IEnumerable<uint>, Task<IEnumerable<IIdCacheEntry<T>>>> aFetch);
    }
}
