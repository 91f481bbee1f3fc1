/*
 * Caches fetched entries per session in one shared least-recently-used list capped at a fixed
 * size. Entries serves what the cache holds, fetches only the missing ids in one call and stores
 * the results. SetValid and Dispose drop a session's entries. All state sits behind one lock,
 * which the nested session also takes so that disposal and late fetch results cannot interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Holds up to a maximum number of records across all sessions; when full, the record read
    /// longest ago is dropped. Safe to use from any thread.
    /// </summary>
    public class IdCache<T> : IIdCache<T>
    {
        private readonly object iLock = new object();
        /// <summary>
        /// A maximum of zero makes every Put evict at once, so nothing is kept.
        /// </summary>
        private readonly uint iMaxEntries;
        // Most recently read at the front.
        private readonly LinkedList<KeyValuePair<string, IIdCacheEntry<T>>> iOrder = new LinkedList<KeyValuePair<string, IIdCacheEntry<T>>>();
        /// <summary>
        /// Maps each session-and-id key to its node in iOrder, so a lookup and a move to the front
        /// both take constant time.
        /// </summary>
        private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, IIdCacheEntry<T>>>> iLookup = new Dictionary<string, LinkedListNode<KeyValuePair<string, IIdCacheEntry<T>>>>();

        public IdCache(uint aMaxEntries)
        {
            iMaxEntries = aMaxEntries;
        }

        public IIdCacheSession<T> CreateSession(string aId, Func<IEnumerable<uint>, Task<IEnumerable<IIdCacheEntry<T>>>> aFetch)
        {
            return new IdCacheSession(this, aId, aFetch);
        }

        private static string Key(string aSession, uint aId)
        {
            // Ids contain no slash, so the text after the last slash is always the id and keys
            // from different sessions cannot clash; session "a" with id 7 gives "a/7".
            return aSession + "/" + aId;
        }

        private IIdCacheEntry<T> Get(string aSession, uint aId)
        {
            lock (iLock)
            {
                if (iLookup.TryGetValue(Key(aSession, aId), out var node))
                {
                    iOrder.Remove(node);
                    iOrder.AddFirst(node);
                    return node.Value.Value;
                }
                return null;
            }
        }

        private void Put(string aSession, IIdCacheEntry<T> aEntry)
        {
            lock (iLock)
            {
                string key = Key(aSession, aEntry.Id);
                if (iLookup.TryGetValue(key, out var node))
                {
                    iOrder.Remove(node);
                }
                // Putting an existing key again replaces the old node, and the entry goes to the
                // front. With a maximum of 2: put 1, put 2, get 1, then put 3 evicts 2, because 1
                // was read more recently.
                node = iOrder.AddFirst(new KeyValuePair<string, IIdCacheEntry<T>>(aSession, aEntry));
                iLookup[key] = node;
                while (iOrder.Count > iMaxEntries)
                {
                    var last = iOrder.Last;
                    iOrder.RemoveLast();
                    iLookup.Remove(Key(last.Value.Key, last.Value.Value.Id));
                }
            }
        }

        private void Drop(string aSession, Func<uint, bool> aWhere)
        {
            lock (iLock)
            {
                // The matches are copied to a list first, because removing from iLookup while
                // enumerating its values would throw.
                foreach (var node in iLookup.Values.Where(n => n.Value.Key == aSession && aWhere(n.Value.Value.Id)).ToList())
                {
                    iOrder.Remove(node);
                    iLookup.Remove(Key(aSession, node.Value.Value.Id));
                }
            }
        }

        private class IdCacheSession : IIdCacheSession<T>
        {
            private readonly IdCache<T> iCache;
            private readonly string iId;
            private readonly Func<IEnumerable<uint>, Task<IEnumerable<IIdCacheEntry<T>>>> iFetch;
            private bool iDisposed;

            public IdCacheSession(IdCache<T> aCache, string aId, Func<IEnumerable<uint>, Task<IEnumerable<IIdCacheEntry<T>>>> aFetch)
            {
                iCache = aCache;
                iId = aId;
                iFetch = aFetch;
            }

            public Task<IEnumerable<IIdCacheEntry<T>>> Entries(IEnumerable<uint> aIds)
            {
                // Duplicates stay in ids, so the result repeats them, while lookups and the fetch
                // use each id once. Asking for [5, 3, 5] with 5 cached fetches [3] and returns
                // entries for 5, 3, 5.
                var ids = aIds.ToList();
                var found = new Dictionary<uint, IIdCacheEntry<T>>();
                foreach (uint id in ids.Distinct())
                {
                    var entry = iCache.Get(iId, id);
                    if (entry != null)
                    {
                        found[id] = entry;
                    }
                }
                var missing = ids.Distinct().Where(id => !found.ContainsKey(id)).ToList();
                if (missing.Count == 0)
                {
                    return Task.FromResult(InOrder(ids, found));
                }
                // If the fetch faults, reading t.Result throws and the returned task faults too;
                // ids the fetch does not return are left out of the result.
                return iFetch(missing).ContinueWith(t =>
                {
                    foreach (var entry in t.Result)
                    {
                        found[entry.Id] = entry;
                        lock (iCache.iLock)
                        {
                            // Checking iDisposed under the cache lock means a fetch that finishes
                            // after Dispose adds nothing back for this session.
                            if (!iDisposed)
                            {
                                iCache.Put(iId, entry);
                            }
                        }
                    }
                    return InOrder(ids, found);
                });
            }

            private static IEnumerable<IIdCacheEntry<T>> InOrder(IList<uint> aIds, Dictionary<uint, IIdCacheEntry<T>> aFound)
            {
                return aIds.Where(aFound.ContainsKey).Select(id => aFound[id]).ToList();
            }

            public void SetValid(IList<uint> aValid)
            {
                var valid = new HashSet<uint>(aValid);
                // Drops only this session's entries whose ids are missing from aValid; other
                // sessions are untouched.
                iCache.Drop(iId, id => !valid.Contains(id));
            }

            public void Dispose()
            {
                lock (iCache.iLock)
                {
                    iDisposed = true;
                    iCache.Drop(iId, id => true);
                }
            }
        }
    }
}
