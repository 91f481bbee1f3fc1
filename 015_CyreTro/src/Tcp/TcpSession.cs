/*
 * Runs one accepted TCP connection at a time for a reusable, pooled session. Run attaches the
 * socket and gives the session to the handler as an ITcpStream. When the handler reports
 * completion, the send queue is flushed, the socket disposed and the session handed back through
 * the callback given to Run. Received byte arrays arrive in ProcessReceive and either feed a
 * waiting Receiver or queue in iReceiveQueue until a Read consumes them, while iClosed marks that
 * no more data will come. Writes go into SendQueue, which is given BeginSend to copy each queued
 * segment into this session's send slice and start sending; ProcessSend reports each result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CyreTro.Tcp
{
    class TcpSession : ITcpStream, IDisposable
    {
        const byte kNewline = (byte)'\n';
        const byte kCarriageReturn = (byte)'\r';
        const int kMaxSendQueueBytes = 8 * 1024 * 1024;

        private readonly ITcpSessionHandler iTcpSessionHandler;
        private readonly CancellationToken iCancellationToken;
        private readonly int iReceiveOffset;
        private readonly int iReceiveCount;
        private readonly int iSendOffset;
        private readonly int iSendCount;
        private readonly SocketAsyncEventArgs iReceiveEventArgs;
        private readonly SocketAsyncEventArgs iSendEventArgs;
        /// <summary>
        /// Received arrays not yet consumed by a reader; it is also the lock for iClosed and
        /// iReceiver.
        /// </summary>
        private readonly LinkedList<byte[]> iReceiveQueue;
        private readonly SendQueue iSendQueue;
        /// <summary>
        /// Guards iSocket and iCallback; whoever swaps iSocket to null under it is the only one
        /// that disposes that socket.
        /// </summary>
        private object iSocketLock;
        private TcpSocket iSocket;
        private Action<TcpSession> iCallback;
        /// <summary>
        /// A read waiting for data; it is set only while iReceiveQueue is empty, so any excess it
        /// returns belongs at the queue's front.
        /// </summary>
        private Receiver iReceiver;
        private bool iClosed;
        private object iDiagnosticsLock;
        private int iDiagnosticsOpenCount;
        private int iDiagnosticsCloseCount;
        private int iDiagnosticsReceiveBytes;

        public TcpSession(ITcpSessionHandler aTcpSessionHandler, CancellationToken aCancellationToken, byte[] aBuffer, int aReceiveOffset, int aReceiveCount, int aSendOffset, int aSendCount)
        {
            iTcpSessionHandler = aTcpSessionHandler;
            iCancellationToken = aCancellationToken;
            iReceiveOffset = aReceiveOffset;
            iReceiveCount = aReceiveCount;
            iSendOffset = aSendOffset;
            iSendCount = aSendCount;
            iReceiveEventArgs = new SocketAsyncEventArgs();
            // The receive args keep this session's receive slice of the shared buffer for the
            // session's whole life.
            iReceiveEventArgs.SetBuffer(aBuffer, iReceiveOffset, iReceiveCount);
            iSendEventArgs = new SocketAsyncEventArgs();
            // The send args are attached to the shared array with zero length; BeginSend sets the
            // offset and count for each segment so data lands in the send slice.
            iSendEventArgs.SetBuffer(aBuffer, 0, 0);
            iReceiveQueue = new LinkedList<byte[]>();
            iSendQueue = new SendQueue(kMaxSendQueueBytes, BeginSend);
            iSocketLock = new object();
            // Starts closed, so a read before Run reports end of stream instead of waiting.
            iClosed = true;
            iDiagnosticsLock = new object();
            iDiagnosticsOpenCount = 0;
            iDiagnosticsCloseCount = 0;
            iDiagnosticsReceiveBytes = 0;
        }

        public ITcpSessionDiagnostics GetDiagnostics()
        {
            lock (iDiagnosticsLock)
            {
                return new TcpSessionDiagnostics(iDiagnosticsOpenCount, iDiagnosticsCloseCount, iDiagnosticsReceiveBytes, iSendQueue.GetDiagnostics());
            }
        }

        public void Run(Socket aSocket, Action<TcpSession> aCallback)
        {
            lock (iReceiveQueue)
            {
                // Reopens the stream for the new connection; the previous use left the receive
                // queue cleared in FlushComplete or ProcessClose.
                iClosed = false;
            }

            lock (iSocketLock)
            {
                iCallback = aCallback;
                iSocket = new TcpSocket(aSocket, iSendEventArgs, iReceiveEventArgs, ProcessSend, ProcessReceive, ProcessClose);
            }

            lock (iDiagnosticsLock)
            {
                ++iDiagnosticsOpenCount;
            }

            try
            {
                iTcpSessionHandler.Process(this, HandlerComplete);
            }
            catch
            {
                // If Process throws synchronously, HandlerComplete still runs, so the connection
                // is torn down and the session returns to the pool; otherwise the server's session
                // count would never be released.
                HandlerComplete();
            }
        }

        private void HandlerComplete()
        {
            // Always flush any unsent data.
            iSendQueue.Flush(FlushComplete);
        }

        /// <summary>
        /// Marks the stream closed and drops unread data, detaches the socket under the lock so
        /// Close cannot dispose it again, clears the send queue, and only then hands the session
        /// back.
        /// </summary>
        private void FlushComplete()
        {
            lock (iReceiveQueue)
            {
                iClosed = true;
                iReceiveQueue.Clear();
            }

            TcpSocket socket = null;
            lock (iSocketLock)
            {
                if (iSocket != null)
                {
                    socket = iSocket;
                    iSocket = null;
                }
            }

            if (socket != null)
            {
                socket.Dispose();
            }

            iSendQueue.Clear(SocketError.Success);
            
            // This must come last: once called, the server may give this session to a new
            // connection.
            iCallback(this);
        }

        /// <summary>
        /// Counts the bytes, then either feeds a parked receiver or queues the array. A receiver
        /// that is not yet satisfied stays parked with the data it absorbed.
        /// </summary>
        private void ProcessReceive(byte[] aBuffer)
        {
            Receiver receiver = null;

            lock (iDiagnosticsLock)
            {
                iDiagnosticsReceiveBytes += aBuffer.Length;
            }

            lock (iReceiveQueue)
            {
                if (iReceiver != null)
                {
                    if (iReceiver.Add(aBuffer))
                    {
                        if (iReceiver.Excess != null)
                        {
                            // AddLast here is effectively the front, since the queue is always
                            // empty while a receiver is parked; the excess holds bytes the
                            // receiver did not take.
                            iReceiveQueue.AddLast(iReceiver.Excess);
                        }
                        receiver = iReceiver;
                        iReceiver = null;
                    }
                }
                else
                {
                    iReceiveQueue.AddLast(aBuffer);
                }
            }

            if (receiver != null)
            {
                // Called outside the lock so a callback that starts another read or blocks does
                // not hold iReceiveQueue.
                receiver.InvokeCallback();
            }
        }

        /// <summary>
        /// Marks the stream ended, discards unread data, clears the send queue with ConnectionReset
        /// and wakes any parked reader with end of stream; the reader is woken outside the lock.
        /// </summary>
        private void ProcessClose()
        {
            Receiver receiver = null;

            lock (iReceiveQueue)
            {
                iClosed = true;
                iReceiveQueue.Clear();
                if (iReceiver != null)
                {
                    receiver = iReceiver;
                    iReceiver = null;
                }
            }

            iSendQueue.Clear(SocketError.ConnectionReset);

            if (receiver != null)
            {
                receiver.InvokeEndOfStream();
            }
        }

        private bool BeginSend()
        {
            // After Close there is no socket: the send fails as on a closed socket.
            TcpSocket socket = iSocket;
            if (socket == null)
            {
                throw new SocketException((int)SocketError.NotConnected);
            }
            // A null segment means nothing is queued, reported as false.
            byte[] segment = iSendQueue.Read();
            if (segment == null)
            {
                return false;
            }
            // Segments fit the send slice because Write splits anything larger than iSendCount
            // (262144 bytes) into chunks of at most that size.
            Array.Copy(segment, 0, iSendEventArgs.Buffer, iSendOffset, segment.Length);
            iSendEventArgs.SetBuffer(iSendOffset, segment.Length);
            socket.SendAsync();
            return true;
        }

        private void ProcessSend()
        {
            iSendQueue.SendComplete(iSendEventArgs.SocketError);
        }

        /// <summary>
        /// Drains queued arrays into the receiver until it is satisfied. If the queue runs dry on
        /// an open stream, the receiver is parked for ProcessReceive; on a closed stream it gets
        /// end of stream.
        /// </summary>
        private void Read(Receiver aReceiver)
        {
            for (;;)
            {
                byte[] buffer;
                lock (iReceiveQueue)
                {
                    if (iReceiveQueue.Count == 0)
                    {
                        if (iClosed)
                        {
                            break; // End of stream: fall through to invoke aReceiver.InvokeEndOfStream().
                        }
                        iReceiver = aReceiver;
                        return;
                    }

                    buffer = iReceiveQueue.First<byte[]>();
                    iReceiveQueue.RemoveFirst();
                }

                // False means the receiver needs more, so the loop takes the next queued array.
                if (aReceiver.Add(buffer))
                {
                    if (aReceiver.Excess != null)
                    {
                        lock (iReceiveQueue)
                        {
                            // AddFirst keeps the leftover bytes ahead of data that arrived later.
                            iReceiveQueue.AddFirst(aReceiver.Excess);
                        }
                    }
                    aReceiver.InvokeCallback();
                    return;
                }
            }

            aReceiver.InvokeEndOfStream();
        }

        /// <summary>
        /// Empty input gives an empty array and a single segment is returned as is, without
        /// copying. Otherwise, for example, segments of 3 and 5 bytes with aTotal 8 become one
        /// 8-byte array; aTotal must equal the sum of the lengths.
        /// </summary>
        private byte[] Concatenate(IEnumerable<byte[]> aSegments, int aTotal)
        {
            var count = aSegments.Count();
            if (count == 0)
            {
                return new byte[0];
            }
            if (count == 1)
            {
                return aSegments.First<byte[]>();
            }

            var result = new byte[aTotal];
            var offset = 0;
            foreach (var segment in aSegments)
            {
                Array.Copy(segment, 0, result, offset, segment.Length);
                offset += segment.Length;
            }
            return result;
        }

        /// <summary>
        /// Copies every segment into aBuffer from aOffset onward, so the caller's buffer must have
        /// room for aTotal bytes after aOffset; aTotal itself is not read.
        /// </summary>
        private void Concatenate(IEnumerable<byte[]> aSegments, int aTotal, byte[] aBuffer, int aOffset)
        {
            int offset = aOffset;
            foreach (var segment in aSegments)
            {
                Array.Copy(segment, 0, aBuffer, offset, segment.Length);
                offset += segment.Length;
            }
        }

        /// <summary>
        /// Lazy, so each segment is decoded only when the callback enumerates it; Encoding.ASCII
        /// turns bytes above 127 into '?'.
        /// </summary>
        private IEnumerable<string> Stringify(IEnumerable<byte[]> aSegments)
        {
            foreach (var segment in aSegments)
            {
                yield return Encoding.ASCII.GetString(segment);
            }
        }

        /// <summary>
        /// Decodes the segments and drops one final carriage return from the last one. For example,
        /// segments "GET /" and "x\r" give "GET /x", and a lone "\r" gives an empty string.
        /// </summary>
        private string ConcatenateLine(IEnumerable<byte[]> aSegments, int aTotal, Encoding aEncoding)
        {
            var count = aSegments.Count();
            if (count == 0)
            {
                return string.Empty;
            }
            if (count == 1)
            {
                var line = aSegments.First<byte[]>();
                var last = line.Length;
                if (last == 0)
                {
                    return string.Empty;
                }
                if (line[last - 1] == kCarriageReturn)
                {
                    last -= 1;
                    if (last == 0)
                    {
                        return string.Empty;
                    }
                    return aEncoding.GetString(line, 0, last);
                }
                return aEncoding.GetString(line);
            }

            var builder = new StringBuilder(aTotal);
            foreach (var segment in aSegments.Take<byte[]>(count - 1))
            {
                builder.Append(aEncoding.GetString(segment));
            }
            var lastSegment = aSegments.Last<byte[]>();
            var lastLength = lastSegment.Length;
            if (lastLength == 0)
            {
                return builder.ToString();
            }
            if (lastSegment[lastLength - 1] == kCarriageReturn)
            {
                lastLength -= 1;
                if (lastLength == 0)
                {
                    return builder.ToString();
                }
                builder.Append(aEncoding.GetString(lastSegment, 0, lastLength));
                return builder.ToString();
            }
            builder.Append(aEncoding.GetString(lastSegment));
            return builder.ToString();
        }

        private void WriteLine(byte[] aValue, byte[] aNewline)
        {
            iSendQueue.Write(aValue);
            iSendQueue.Write(aNewline);
        }

        #region ITcpStream Members

        public CancellationToken CancellationToken
        {
            get
            {
                return iCancellationToken;
            }
        }

        /// <summary>
        /// Splits buffers longer than iSendCount so each queued segment fits the send slice; a 600
        /// KiB buffer becomes chunks of 256, 256 and 88 KiB. Smaller buffers are queued without a
        /// copy here, and null or empty ones write nothing.
        /// </summary>
        public void Write(byte[] aBuffer)
        {
            if (aBuffer != null)
            {
                var remain = aBuffer.Length;
                if (remain > iSendCount)
                {
                    var offset = 0;
                    while (remain > iSendCount)
                    {
                        var copy = new byte[iSendCount];
                        Array.Copy(aBuffer, offset, copy, 0, iSendCount);
                        iSendQueue.Write(copy);
                        offset += iSendCount;
                        remain -= iSendCount;
                    }
                    if (remain > 0)
                    {
                        var copy = new byte[remain];
                        Array.Copy(aBuffer, offset, copy, 0, remain);
                        iSendQueue.Write(copy);
                    }
                }
                else
                {
                    if (remain > 0)
                    {
                        iSendQueue.Write(aBuffer);
                    }
                }
            }
        }

        public void Write(IEnumerable<byte[]> aBuffers)
        {
            if (aBuffers != null)
            {
                foreach (var b in aBuffers)
                {
                    Write(b);
                }
            }
        }

        public void Write(byte[] aBuffer, int aOffset, int aBytes)
        {
            if (aBuffer != null)
            {
                var remain = aBytes;
                if (remain > iSendCount)
                {
                    var offset = aOffset;
                    while (remain > iSendCount)
                    {
                        var copy = new byte[iSendCount];
                        Array.Copy(aBuffer, offset, copy, 0, iSendCount);
                        iSendQueue.Write(copy);
                        offset += iSendCount;
                        remain -= iSendCount;
                    }
                    if (remain > 0)
                    {
                        var copy = new byte[remain];
                        Array.Copy(aBuffer, offset, copy, 0, remain);
                        iSendQueue.Write(copy);
                    }
                }
                else
                {
                    if (remain > 0)
                    {
                        // A whole array is queued as is; a part is copied so the segment holds
                        // exactly aBytes bytes.
                        if (aOffset == 0 && aBytes == aBuffer.Length)
                        {
                            iSendQueue.Write(aBuffer);
                        }
                        else
                        {
                            var copy = new byte[remain];
                            Array.Copy(aBuffer, aOffset, copy, 0, remain);
                            iSendQueue.Write(copy);
                        }
                    }
                }
            }
        }

        public void WriteLineCrLf(string aValue, Encoding aEncoding)
        {
            // A null or empty string writes nothing, not even the line ending; the two-byte ending
            // goes straight to the queue because it is far below iSendCount.
            if (aValue != null && aValue.Length > 0)
            {
                Write(aEncoding.GetBytes(aValue));
                iSendQueue.Write(new byte[] { kCarriageReturn, kNewline });
            }
        }

        public void WriteLineLf(string aValue, Encoding aEncoding)
        {
            if (aValue != null && aValue.Length > 0)
            {
                Write(aEncoding.GetBytes(aValue));
                iSendQueue.Write(new byte[] { kNewline });
            }
        }

        /// <summary>
        /// Blocks the calling thread until the send queue runs the flush callback.
        /// </summary>
        public void Flush()
        {
            using (var done = new ManualResetEvent(false))
            {
                iSendQueue.Flush(() => done.Set());
                done.WaitOne();
            }
        }

        public void ReadHeaders(Action<IEnumerable<string>> aCallback)
        {
            Read(new ReceiverHeaders((segments, total) =>
            {
                if (segments == null)
                {
                    // Null segments reach the caller as null; in ReadAtMost they are reported as 0
                    // bytes.
                    aCallback(null);
                }
                else
                {
                    aCallback(Stringify(segments));
                }
            }));
        }

        public void ReadExact(Action<byte[]> aCallback, int aBytes)
        {
            Read(new ReceiverExact((segments, total) =>
            {
                if (segments == null)
                {
                    aCallback(null);
                }
                else
                {
                    aCallback(Concatenate(segments, total));
                }
            }, aBytes));
        }

        /// <summary>
        /// The callback gets the byte count placed in aBuffer from aOffset onward, or 0 when the
        /// stream has ended.
        /// </summary>
        public void ReadAtMost(Action<int> aCallback, byte[] aBuffer, int aOffset, int aBytes)
        {
            Read(new ReceiverAtMost((segments, total) =>
            {
                if (segments == null)
                {
                    aCallback(0);
                }
                else
                {
                    Concatenate(segments, total, aBuffer, aOffset);
                    aCallback(total);
                }
            }, aBytes));
        }

        public void ReadUntil(Action<byte[]> aCallback, byte aSeparator)
        {
            Read(new ReceiverUntil((segments, total) =>
            {
                if (segments == null)
                {
                    aCallback(null);
                }
                else
                {
                    aCallback(Concatenate(segments, total));
                }
            }, aSeparator));
        }

        public void ReadLine(Action<string> aCallback, Encoding aEncoding)
        {
            // Reads up to '\n'; ConcatenateLine then drops a trailing carriage return, so CRLF and
            // LF line endings both work.
            Read(new ReceiverUntil((segments, total) =>
            {
                if (segments == null)
                {
                    aCallback(null);
                }
                else
                {
                    aCallback(ConcatenateLine(segments, total, aEncoding));
                }
            }, kNewline));
        }

        /// <summary>
        /// Only disposes the socket and counts the close; the session returns to the pool through
        /// HandlerComplete, not here. The close count rises even when the socket was already gone.
        /// </summary>
        public void Close()
        {
            TcpSocket socket = null;

            lock (iSocketLock)
            {
                if (iSocket != null)
                {
                    socket = iSocket;
                    iSocket = null;
                }
            }

            if (socket != null)
            {
                socket.Dispose();
            }

            lock (iDiagnosticsLock)
            {
                ++iDiagnosticsCloseCount;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases only the event args; the server calls this when it tears down the session pool.
        /// </summary>
        public void Dispose()
        {
            iReceiveEventArgs.Dispose();
            iSendEventArgs.Dispose();
        }

        #endregion
    }
}
