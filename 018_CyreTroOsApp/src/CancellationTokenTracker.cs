/*
 * Keeps one CancellationTokenSource per key, so callers can hand out tokens and later cancel them
 * by key. Register, TryRemove and Dispose each lock the dictionary, and each throws
 * InvalidOperationException through Do.Assert once the tracker is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.Os.App
{
    public class CancellationTokenTracker<T> : IDisposable
    {
        private readonly Dictionary<T, CancellationTokenSource> trackedTokens;
        private bool disposed = false;

        public CancellationTokenTracker()
        {
            trackedTokens = new Dictionary<T, CancellationTokenSource>();
        }

        public CancellationToken Register(T key)
        {
            lock (trackedTokens)
            {
                Do.Assert(!disposed);
                // A duplicate key throws instead of replacing a live source.
                Do.Assert(!trackedTokens.ContainsKey(key));
				CancellationTokenSource cts = new CancellationTokenSource();
                trackedTokens[key] = cts;
                return cts.Token;
            }
        }

        public bool TryRemove(T key, bool callCancel = false)
        {
            CancellationTokenSource trackedTokenSource = null;
            lock (trackedTokens)
            {
                Do.Assert(!disposed);
                if (trackedTokens.ContainsKey(key))
                {
                    trackedTokenSource = trackedTokens[key];
                    trackedTokens.Remove(key);
                }
            }

            // Cancel and Dispose run after the lock is released, so token callbacks never execute
            // while the dictionary is locked. The method returns false when the key was never
            // registered or was already removed.
            if (trackedTokenSource != null)
            {
                if (callCancel)
                {
                    trackedTokenSource.Cancel();
                }
                trackedTokenSource.Dispose();
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Marks the tracker disposed and empties the dictionary under the lock, then cancels and
        /// disposes every remaining source outside it; a second call throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            IEnumerable<CancellationTokenSource> trackedItems;
            lock (trackedTokens)
            {
                Do.Assert(!disposed);
                disposed = true;
                trackedItems = trackedTokens.Values.ToArray();
                trackedTokens.Clear();
            }
            foreach (CancellationTokenSource item in trackedItems)
            {
                item.Cancel();
                item.Dispose();
            }
        }
    }
}
