/*
 * A snapshot with no items: Total is always zero, Alpha is null, and Read calls the callback at
 * once, on the caller's thread, with an empty fragment at the requested index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace Kazoo.Core.Adapters
{
    internal partial class NullSnapshot<T> : IWatchableSnapshot<T>
    {
        public uint Total {
            get {
                return 0;
            }
        }

        public IEnumerable<uint> Alpha {
            get {
                return null;
            }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback)
        {
            aCallback(new WatchableFragment<T>(aIndex, Enumerable.Empty<T>()));
        }
    }
}
