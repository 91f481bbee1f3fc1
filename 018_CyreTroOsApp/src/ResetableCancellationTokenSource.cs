using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A cancellation source that can be used again: Reset cancels the current token and starts a
    /// fresh one, which Token then returns. Dispose cancels the current token.
    /// </summary>
    public class ResetableCancellationTokenSource : IDisposable
    {
        private readonly object iLock = new object();
        private CancellationTokenSource iSource = new CancellationTokenSource();

        public CancellationToken Token
        {
            get
            {
                lock (iLock)
                {
                    return iSource.Token;
                }
            }
        }

        public void Reset()
        {
            CancellationTokenSource previous;
            lock (iLock)
            {
                previous = iSource;
                iSource = new CancellationTokenSource();
            }
            // Cancelled outside the lock, so callbacks registered on the old token may read Token.
            // The old source is not disposed: holders of its token may still register on it.
            previous.Cancel();
        }

        public void Dispose()
        {
            CancellationTokenSource source;
            lock (iLock)
            {
                source = iSource;
            }
            source.Cancel();
            source.Dispose();
        }
    }
}
