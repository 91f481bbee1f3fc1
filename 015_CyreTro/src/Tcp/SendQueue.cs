/*
 * Buffers outgoing byte arrays under a byte limit and drives sending through the supplied iSend
 * function. Write enqueues a buffer and, if no send is in progress, starts one; the sender pulls
 * data with Read, and SendComplete starts the next send after each completion. A socket error,
 * from a send or passed to Clear, empties the queue, wakes blocked writers and makes later writes
 * throw. Flush runs its callback once everything queued has been read, or at once when nothing is
 * pending or an error is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace CyreTro.Tcp
{
    internal class SendQueue
    {
        /// <summary>
        /// Writers block while adding a buffer would push the queued byte count past this, unless
        /// the queue is empty.
        /// </summary>
        private readonly int iMaxBytes;
        /// <summary>
        /// Starts a send; a false result clears iSending, marking no send as in progress.
        /// </summary>
        private readonly Func<bool> iSend;
        private readonly object iLock;
        /// <summary>
        /// Set whenever queued bytes are removed or an error is recorded, waking writers that wait
        /// for room.
        /// </summary>
        private readonly ManualResetEvent iWait;
        private readonly Queue<byte[]> iQueue;
        /// <summary>
        /// Bytes currently queued, kept equal to the sum of the buffer lengths in iQueue.
        /// </summary>
        private volatile int iCount;
        private SocketError iError;
        private bool iSending;
        /// <summary>
        /// Pending flush callbacks, combined into one delegate and run outside the lock.
        /// </summary>
        private Action iFlushCallback;

        private int iDiagnosticsFlushCount;
        private int iDiagnosticsFlushedCount;
        private int iDiagnosticsFullCount;
        private int iDiagnosticsClearCount;
        private int iDiagnosticsQueuedBytes;
        private int iDiagnosticsClearedBytes;
        private int iDiagnosticsSentBytes;

        public SendQueue(int aMaxBytes, Func<bool> aSend)
        {
            iMaxBytes = aMaxBytes;
            iSend = aSend;
            iLock = new object();
            iWait = new ManualResetEvent(false);
            iQueue = new Queue<byte[]>();
            iCount = 0;
            iError = SocketError.Success;
            iSending = false;

            iDiagnosticsFlushCount = 0;
            iDiagnosticsFlushedCount = 0;
            iDiagnosticsFullCount = 0;
            iDiagnosticsClearCount = 0;
            iDiagnosticsQueuedBytes = 0;
            iDiagnosticsClearedBytes = 0;
            iDiagnosticsSentBytes = 0;
        }

        public ISendQueueDiagnostics GetDiagnostics()
        {
            return new SendQueueDiagnostics(iDiagnosticsFlushCount, iDiagnosticsFlushedCount,
                iDiagnosticsFullCount, iDiagnosticsClearCount,
                iDiagnosticsQueuedBytes, iDiagnosticsClearedBytes, iDiagnosticsSentBytes, iCount);
        }

        /// <summary>
        /// Records the error so later writes throw, discards everything queued, and runs any
        /// pending flush callback after the lock is released.
        /// </summary>
        public void Clear(SocketError aError)
        {
            Action callback = null;

            lock (iLock)
            {
                iError = aError;

                iDiagnosticsClearedBytes += iCount;
                iDiagnosticsClearCount++;

                iQueue.Clear();
                iCount = 0;
                iWait.Set();

                callback = iFlushCallback;

                if (callback != null)
                {
                    iDiagnosticsFlushedCount++;
                }

                iFlushCallback = null;
                iSending = false;
            }

            if (callback != null)
            {
                callback();
            }
        }

        public void Write(byte[] aBuffer)
        {
            lock (iLock)
            {
                bool full = false;

                while (true)
                {
                    if (iError != SocketError.Success)
                    {
                        throw new SocketException((int)iError);
                    }

                    int count = iCount + aBuffer.Length;

                    // The iCount > 0 test lets a single buffer larger than iMaxBytes through when
                    // the queue is empty. For example, with a limit of 100 and 80 bytes queued, a
                    // 30-byte write waits until Read drains enough for the sum to fit.
                    if (count > iMaxBytes && iCount > 0)
                    {
                        full = true;

                        // The lock is released while waiting so Read, SendComplete or Clear can
                        // make room or set an error; the loop then re-checks both.
                        iWait.Reset();
                        Monitor.Exit(iLock);
                        iWait.WaitOne();
                        Monitor.Enter(iLock);
                    }
                    else
                    {
                        if (full)
                        {
                            iDiagnosticsFullCount++;
                        }

                        iDiagnosticsQueuedBytes += aBuffer.Count();

                        iQueue.Enqueue(aBuffer);
                        iCount = count;

                        if (!iSending)
                        {
                            // Set before the send: one that completes at once re-enters
                            // SendComplete, which clears it when nothing is left to send.
                            iSending = true;
                            try
                            {
                                if (!iSend())
                                {
                                    iSending = false;
                                }
                            }
                            catch (SocketException se)
                            {
                                // A send that fails to start records the error, drops what is
                                // queued and passes the exception on to the writer.
                                iSending = false;
                                iError = se.SocketErrorCode;
                                iQueue.Clear();
                                iCount = 0;
                                throw;
                            }
                        }

                        break;
                    }
                }
            }
        }

        public void SendComplete(SocketError aError)
        {
            lock (iLock)
            {
                // Once an error is recorded the queue is already empty, so only the in-progress
                // flag is cleared.
                if (iError != SocketError.Success)
                {
                    iSending = false;
                }
                else if (aError != SocketError.Success)
                {
                    iSending = false;
                    iError = aError;
                    iQueue.Clear();
                    iCount = 0;
                    iWait.Set();
                }
                else
                {
                    try
                    {
                        if (!iSend())
                        {
                            iSending = false;
                        }
                    }
                    catch (SocketException se)
                    {
                        iSending = false;
                        iError = se.SocketErrorCode;
                        iQueue.Clear();
                        iCount = 0;
                        iWait.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Hands out the oldest buffer and wakes waiting writers; when nothing is queued it returns
        /// null and runs any pending flush callback outside the lock.
        /// </summary>
        public byte[] Read()
        {
            Action callback = null;

            lock (iLock)
            {
                if (iCount > 0)
                {
                    byte[] buffer = iQueue.Dequeue();
                    iCount -= buffer.Length;

                    iDiagnosticsSentBytes += buffer.Length;

                    iWait.Set();

                    return buffer;
                }

                callback = iFlushCallback;

                if (callback != null)
                {
                    iDiagnosticsFlushedCount++;
                }

                iFlushCallback = null;
            }

            if (callback != null)
            {
                callback();
            }

            return null;
        }

        public void Flush(Action aCallback)
        {
            lock (iLock)
            {
                iDiagnosticsFlushCount++;

                if (iError == SocketError.Success)
                {
                    // A flush waits while a send is in progress or bytes remain, since a deferred
                    // callback runs only when Read finds the queue empty or Clear is called.
                    if (iSending || iCount > 0)
                    {
                        iFlushCallback += aCallback;
                        return;
                    }
                }

                iDiagnosticsFlushedCount++;
            }

            aCallback();
        }
    }
}
