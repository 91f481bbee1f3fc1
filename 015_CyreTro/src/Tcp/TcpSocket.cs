/*
 * Wraps a connected Socket with one reusable SocketAsyncEventArgs for sending and one for
 * receiving. The constructor starts a continuous receive loop, and received data, send completions
 * and closure are reported through callbacks. All state is guarded by locking on the socket
 * object, and every callback runs with that lock released. iOutstandingAsyncRequests counts
 * operations in flight; after close, each finishing operation releases the semaphore instead, and
 * Dispose waits once per outstanding operation before disposing the socket.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using CyreTro.Os;

namespace CyreTro.Tcp
{
    internal class TcpSocket : IDisposable
    {
        private readonly Socket iSocket;
        private readonly SocketAsyncEventArgs iSendEventArgs;
        private readonly SocketAsyncEventArgs iReceiveEventArgs;
        private readonly Action iSendCallback;
        private readonly Action<byte[]> iReceiveCallback;
        private readonly Action iClosedCallback;
        /// <summary>
        /// Released once by each operation that finishes after close; its maximum of two matches
        /// one send plus one receive in flight.
        /// </summary>
        private readonly Semaphore iSemaphore;
        private int iOutstandingAsyncRequests;
        private bool iClosed;

        public TcpSocket(Socket aSocket, SocketAsyncEventArgs aSendEventArgs, SocketAsyncEventArgs aReceiveEventArgs, Action aSendCallback, Action<byte[]> aReceiveCallback, Action aClosedCallback)
        {
            iSocket = aSocket;
            iSendEventArgs = aSendEventArgs;
            iReceiveEventArgs = aReceiveEventArgs;
            iSendCallback = aSendCallback;
            iReceiveCallback = aReceiveCallback;
            iClosedCallback = aClosedCallback;

            iSendEventArgs.Completed += SendComplete;
            iReceiveEventArgs.Completed += ReceiveComplete;

            iSemaphore = new Semaphore(0, 2);
            iOutstandingAsyncRequests = 0;
            iClosed = false;

            // The first receive is posted here, so the receive callback can run before the
            // constructor returns.
            ReceiveAsync();
        }

        /// <summary>
        /// Counts the receive as outstanding before it starts, as SendAsync does; once closed,
        /// nothing more is received.
        /// </summary>
        private void ReceiveAsync()
        {
            lock (iSocket)
            {
                if (iClosed)
                {
                    return;
                }

                iOutstandingAsyncRequests++;
            }

            try
            {
                // A false return means the receive completed synchronously and Completed will not
                // be raised, so the handler is called directly.
                if (!iSocket.ReceiveAsync(iReceiveEventArgs))
                {
                    ReceiveComplete(iSocket, iReceiveEventArgs);
                }
            }
            catch
            {
                // If already closed, Dispose's count includes this request, so it is balanced by a
                // release; otherwise the count is undone and the socket closed.
                lock (iSocket)
                {
                    if (iClosed)
                    {
                        iSemaphore.Release();
                    }
                    else
                    {
                        iOutstandingAsyncRequests--;

                        DoCloseLocked();
                    }
                }
            }
        }

        private void ReceiveComplete(object aSender, EventArgs aEventArgs)
        {
            lock (iSocket)
            {
                if (iClosed)
                {
                    iSemaphore.Release();
                }
                else
                {
                    int bytes = iReceiveEventArgs.BytesTransferred;

                    // Zero bytes means the remote end closed the connection; either that or an
                    // error closes the socket.
                    if (bytes <= 0 || iReceiveEventArgs.SocketError != SocketError.Success)
                    {
                        iOutstandingAsyncRequests--;

                        DoCloseLocked();
                    }
                    else
                    {
                        // The data is copied out because the event args buffer is reused by the
                        // next receive.
                        byte[] buffer = new byte[bytes];

                        Array.Copy(iReceiveEventArgs.Buffer, iReceiveEventArgs.Offset, buffer, 0, iReceiveEventArgs.BytesTransferred);

                        // This receive is over before the callback runs, so a callback that
                        // disposes the socket does not wait for it.
                        iOutstandingAsyncRequests--;

                        // The lock is released for the callback and the next receive; an exception
                        // from either closes the socket once the lock is retaken.
                        Monitor.Exit(iSocket);

                        bool close = false;

                        try
                        {
                            iReceiveCallback(buffer);
                            ReceiveAsync();
                        }
                        catch
                        {
                            close = true;
                        }

                        Monitor.Enter(iSocket);

                        if (close)
                        {
                            if (!iClosed)
                            {
                                DoCloseLocked();
                            }
                        }
                    }
                }
            }
        }

        public void SendAsync()
        {
            lock (iSocket)
            {
                if (iClosed)
                {
                    // Unlike a receive, a send on a closed socket throws.
                    throw new SocketException();
                }

                iOutstandingAsyncRequests++;
            }

            try
            {
                if (!iSocket.SendAsync(iSendEventArgs))
                {
                    SendComplete(iSocket, iSendEventArgs);
                }
            }
            catch
            {
                lock (iSocket)
                {
                    if (iClosed)
                    {
                        iSemaphore.Release();
                    }
                    else
                    {
                        iOutstandingAsyncRequests--;

                        DoCloseLocked();
                    }
                }

                // After the same bookkeeping as ReceiveAsync, the exception is rethrown to the
                // caller.
                throw;
            }
        }

        private void SendComplete(object aSender, EventArgs aEventArgs)
        {
            lock (iSocket)
            {
                if (iClosed)
                {
                    iSemaphore.Release();
                }
                else
                {
                    // Counted as finished before the lock is released for the callback, as in
                    // ReceiveComplete.
                    iOutstandingAsyncRequests--;

                    Monitor.Exit(iSocket);

                    bool close = false;

                    try
                    {
                        iSendCallback();
                    }
                    catch
                    {
                        close = true;
                    }

                    Monitor.Enter(iSocket);

                    if (close)
                    {
                        if (!iClosed)
                        {
                            DoCloseLocked();
                        }
                    }
                }
            }
        }

        public void Close()
        {
            lock (iSocket)
            {
                if (!iClosed)
                {
                    DoCloseLocked();
                }
            }
        }

        /// <summary>
        /// Needs the lock held and iClosed false; the closed callback runs with the lock released,
        /// and the lock is retaken before returning.
        /// </summary>
        private void DoCloseLocked()
        {
            iClosed = true;

            try
            {
                // Shutdown can throw on an already disconnected socket; that is ignored so Close
                // still runs.
                iSocket.Shutdown(SocketShutdown.Both);
            }
            catch
            {
                // do nothing
            }

            iSocket.Close();

            Monitor.Exit(iSocket);
            iClosedCallback();
            Monitor.Enter(iSocket);
        }

        // Dispose() must be executed on same thread as Close() for any given socket
        public void Dispose()
        {
            lock (iSocket)
            {
                if (!iClosed)
                {
                    DoCloseLocked();
                }

                // Taken after closing: from here each in-flight operation ends by releasing the
                // semaphore instead of decrementing, so waiting this many times blocks until all
                // have finished.
                int outstanding = iOutstandingAsyncRequests;

                if (outstanding > 0)
                {
                    Monitor.Exit(iSocket);

                    while (outstanding-- > 0)
                    {
                        try
                        {
                            iSemaphore.WaitOne();
                        }
                        catch
                        {
                            // do nothing
                        }
                    }

                    Monitor.Enter(iSocket);
                }

                iSocket.Dispose();
            }

            // Handlers are detached and the semaphore disposed only after every outstanding
            // completion has released it.
            iSendEventArgs.Completed -= SendComplete;
            iReceiveEventArgs.Completed -= ReceiveComplete;

            iSemaphore.Dispose();
        }
    }
}
