/*
 * Counts how many holders are using an object so that it can be disposed only when none remain.
 * Lock() returns a DisposeLock that counts in when created and out when disposed, and Dispose
 * requires the count to be zero.
 */
using System;

namespace CyreTro.Os.App
{
    class DisposeLock : IDisposable
    {
        private readonly DisposeHandler iHandler;

        public DisposeLock(DisposeHandler aHandler)
        {
            iHandler = aHandler;
            iHandler.Enter();
        }

        public void Dispose()
        {
            iHandler.Leave();
        }
    }

    public class DisposeHandler : IDisposable
    {
        public DisposeHandler()
        {
            iCount = 0;
            iDisposed = false;
        }

        public IDisposable Lock()
        {
            return new DisposeLock(this);
        }

        /// <summary>
        /// Runs the action under the handler's lock and only if it is not disposed, returning
        /// whether it ran; Dispose waits while the action runs.
        /// </summary>
        public bool WhenNotDisposed(Action aAction)
        {
            lock (this)
            {
                if (!iDisposed)
                {
                    aAction();
                    return true;
                }
            }
            return false;
        }

        internal void Enter()
        {
            lock (this)
            {
                Do.Assert(!iDisposed, "Handler is already disposed");
                iCount++;
            }
        }

        internal void Leave()
        {
            lock (this)
            {
                iCount--;
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                // Marks the handler disposed before checking the count, so a nonzero count throws
                // but still leaves it disposed.
                Do.Assert(!iDisposed);
                iDisposed = true;
                Do.Assert(iCount == 0);
            }
        }

        private int iCount;
        private bool iDisposed;
    }
}
