/*
 * Wraps a client web socket so that it can be connected, read in a background loop and written to
 * through a send queue. Connect first disconnects, then publishes a new socket, TaskQueue and
 * cancellation source under lockObject. Listen starts the receive loop on that source's token, and
 * Send enqueues a write whose token is linked to both the caller's token and the connection token.
 * Disconnect swaps all four connection fields to null under the lock, then outside it cancels the
 * loop, waits up to five seconds, and closes and disposes the socket. Queued sends that run after
 * the socket was swapped cancel instead of writing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App.WebSockets
{
    public class WebSocketClientConnection : IWebSocketClientConnection, IDisposable
    {
        /// <summary>
        /// Chunked sends split messages into frames of at most this many bytes; receives read
        /// through a buffer of kReadBufferSize bytes.
        /// </summary>
        const int kSendChunkSize = 1024;
        const int kReadBufferSize = 1024;

        /// <summary>
        /// Guards socket, sendQueue, connectionTokenSource and listenTask, which Connect,
        /// Disconnect, Listen and queued sends read and swap, the last two from other tasks.
        /// </summary>
        readonly object lockObject;
        /// <summary>
        /// When true, SendQueued splits each message into kSendChunkSize frames; otherwise one
        /// frame carries the whole message.
        /// </summary>
        readonly bool sendChunked;
        readonly IClientWebSocketFactory socketFactory;
        readonly meldaTo.ILog log;

        Task listenTask;
        CancellationTokenSource connectionTokenSource;
        TaskQueue sendQueue;
        IClientWebSocket socket;

        public WebSocketClientConnection(IClientWebSocketFactory socketFactory, bool sendChunked, meldaTo.ILog log)
        {
            this.socketFactory = socketFactory;
            this.sendChunked = sendChunked;
            this.log = log.With(nameof(WebSocketClientConnection), "WebSocketClientConnection");
            this.lockObject = new object();
        }

        public async Task Connect(Uri uri, CancellationToken cancellationToken)
        {
            log.Write("Connecting...");

            // Ensure previous connection closed before continuing.
            await this.Disconnect(cancellationToken);

            // The socket and queue are created outside the lock and then published together, so
            // Send and Listen see both or neither.
            var s = this.socketFactory.Create();

            var q = new TaskQueue(log);
            lock (lockObject)
            {
                Do.Assert(socket == null, "Connect called when socket was not null");
                socket = s;
                sendQueue = q;

                // Each connection gets a fresh source, so cancelling the previous one in
                // Disconnect never reaches this connection's loop or sends.
                this.connectionTokenSource = new CancellationTokenSource();
            }
            try
            {
                await s.ConnectAsync(uri, cancellationToken);
                log.Write("Connected...");
            } catch {
                // On a failed connect the new socket and queue are unpublished and disposed, and
                // the original exception is rethrown to the caller.
                log.Write("Failed...");
                lock (lockObject)
                {
                    socket = null;
                    sendQueue = null;
                }

                s.Dispose();
                q.Dispose();

                throw;
            }
        }

        /// <summary>
        /// Calling it again is harmless: the second call finds socket null and does nothing, which
        /// is how Connect can start with it.
        /// </summary>
        public async Task Disconnect(CancellationToken cancellationToken)
        {
            IClientWebSocket s;
            CancellationTokenSource tokenSource;
            Task task;
            TaskQueue q;
            // Reading and clearing all four fields in one lock means a concurrent Send or Listen
            // sees either the old connection or none.
            lock (lockObject)
            {
                s = socket;
                tokenSource = connectionTokenSource;
                task = listenTask;
                q = sendQueue;

                this.socket = null;
                this.connectionTokenSource = null;
                this.listenTask = null;
                this.sendQueue = null;
            }

            if (s != null)
            {
                log.Write("Disconnecting...");

                // Queued sends that still run after this point find socket no longer equal to
                // their captured socket and cancel their task.
                q.Dispose();

                try
                {
                    // Cancelling ends the listen loop's while check and its pending ReceiveAsync.
                    // The wait is capped at five seconds so a stuck receive cannot hold
                    // Disconnect, and a fault surfacing from the wait is logged.
                    tokenSource?.Cancel();
                    task?.Wait(TimeSpan.FromSeconds(5));
                }
                catch (Exception e)
                {
                    log.Write(e.ToString());
                }
                finally
                {
                    // The token source is disposed whatever the outcome of the cancel and wait.
                    tokenSource?.Dispose();
                }

                try
                {
                    // Close failures are logged rather than thrown, and the finally block disposes
                    // the socket either way.
                    await s.CloseAsync(EWebSocketCloseStatus.NormalClosure, "Client Disconnect", cancellationToken);
                }
                catch (Exception e)
                {
                    log.Write(e.ToString());
                }
                finally
                {
                    try { s.Dispose(); }
                    catch (Exception e) { log.Write(e.ToString()); }
                }

                log.Write("Disconnected...");
            }
        }

        /// <summary>
        /// Call this only after a successful Connect. The loop ends on cancellation or after a
        /// failed receive; errors go to errorHandler, and handler errors let the loop continue.
        /// </summary>
        public void Listen(Action<WebSocketMessage> handler, Action<Exception> errorHandler)
        {
            IClientWebSocket s;
            CancellationToken token;
            lock (lockObject)
            {
                s = socket;
                Do.Assert(connectionTokenSource != null);
                token = connectionTokenSource.Token;
            }

            Do.Assert(s != null);

            // The loop uses only the socket and token captured above, so a later Connect's new
            // socket never feeds this loop.
            var task = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    var received = false;
                    try
                    {
                        var response = await this.Receive(s, token);
                        received = true;
                        handler(response);
                    }
                    catch (Exception ex)
                    {
                        errorHandler(ex);
                        if (!received)
                        {
                            break;
                        }
                    }
                }
            });

            // Stored so that Disconnect can cancel the loop and wait for it to finish.
            lock (lockObject)
            {
                this.listenTask = task;
            }
        }

        /// <summary>
        /// Returns a task tied to the queued write. It is cancelled if either token fires or the
        /// socket changed before its turn, faulted with the write's exception if the write fails,
        /// and successful otherwise.
        /// </summary>
        public Task Send(WebSocketMessage message, CancellationToken cancellationToken)
        {
            IClientWebSocket s;
            CancellationTokenSource linkedTokenSource;
            // tcs bridges the queued callback to the task the caller awaits, since Enqueue itself
            // returns nothing here.
            var tcs = new TaskCompletionSource<bool>();
            ITaskQueue queue;
            lock (lockObject)
            {
                s = this.socket;
                queue = this.sendQueue;

                Do.Assert(connectionTokenSource != null);

                // N.B. we must create the linked token _before_ calling Enqueue, otherwise
                // any token created while queued, will be cancelled as _our_ token will (potentially)
                // have been cancelled by Disconnect.
                linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, connectionTokenSource.Token); ;
            }

            var linkedToken = linkedTokenSource.Token;

            Do.Assert(s != null, "Send: not currently connected");
            Do.Assert(queue != null, "Send: no send queue");

            // The socket is captured now and compared again when the action runs, so a send never
            // reaches a socket installed by a later Connect.
            queue.Enqueue(() =>
            {
                // Check our socket hasn't disconnected etc, in the time between queueing the send, and actually trying to send.
                lock (lockObject)
                {
                    if (socket != s)
                    {
                        // Our socket changed, we must have been disconnected, so return.
                        tcs.SetCanceled();
                        // Every exit path disposes the linked source exactly once, either here or
                        // in the continuation below.
                        linkedTokenSource.Dispose();
                        return;
                    }
                }

                this.SendQueued(s, message.Message, message.MessageType, linkedToken)
                    .ContinueWith(t =>
                    {
                        // Cancellation is checked first, so a write that failed because a token
                        // fired reports as cancelled rather than as an error.
                        if (linkedToken.IsCancellationRequested)
                        {
                            tcs.SetCanceled();
                        }
                        else if (t.IsFaulted)
                        {
                            // t.Exception is the AggregateException wrapping the write's error.
                            tcs.SetException(t.Exception);
                        }
                        else
                        {
                            tcs.SetResult(true);
                        }

                        linkedTokenSource.Dispose();
                    });
            });

            return tcs.Task;
        }

        /// <summary>
        /// With chunking on, 2500 bytes go out as frames of 1024, 1024 and 452 bytes, and
        /// endOfMessage is true only on the last. An empty array sends no frame when chunked and
        /// one empty final frame when not.
        /// </summary>
        async Task SendQueued(IClientWebSocket s, byte[] bytes, EWebSocketMessageType messageType, CancellationToken cancellationToken)
        {
            if (this.sendChunked)
            {
                var remaining = bytes.Length;
                var offset = 0;

                while (remaining > 0)
                {
                    var length = Math.Min(kSendChunkSize, remaining);
                    var segment = new ArraySegment<byte>(bytes, offset, length);

                    remaining -= length;
                    var endOfMessage = remaining == 0;

                    await s.SendAsync(segment, messageType, endOfMessage, cancellationToken);

                    // Advancing by the full chunk size is exact, because only the final chunk can
                    // be shorter and the loop ends right after it.
                    offset += kSendChunkSize;
                }
            }
            else
            {
                var segment = new ArraySegment<byte>(bytes, 0, bytes.Length);

                await s.SendAsync(segment, messageType, true, cancellationToken);
            }
        }

        /// <summary>
        /// Reads frames into a MemoryStream through one reused 1024-byte buffer until a frame
        /// reports EndOfMessage. The message type is taken from the last frame.
        /// </summary>
        async Task<WebSocketMessage> Receive(IClientWebSocket s, CancellationToken cancellationToken)
        {
            var buffer = new byte[kReadBufferSize];
            var segment = new ArraySegment<byte>(buffer, 0, buffer.Length);

            using (var ms = new MemoryStream())
            {
                var endOfMessage = false;
                var result = await s.ReceiveAsync(segment, cancellationToken);

                while (!endOfMessage)
                {
                    if (result.Count != 0 || result.CloseStatus == EWebSocketCloseStatus.Empty)
                    {
                        ms.Write(segment.Array, segment.Offset, result.Count);
                    }

                    // The loop ends only on a frame flagged EndOfMessage, or when ReceiveAsync
                    // throws, for example on cancellation.
                    endOfMessage = result.EndOfMessage;

                    if (!endOfMessage)
                    {
                        result = await s.ReceiveAsync(segment, cancellationToken);
                    }
                }

                ms.Seek(0, SeekOrigin.Begin);

                // Frames of 1024 and 300 bytes, with the second one final, give a 1324-byte
                // Message.
                return new WebSocketMessage
                {
                    MessageType = result.MessageType,
                    Message = ms.ToArray()
                };
            }
        }

        /// <summary>
        /// Blocks on Disconnect without cancellation and logs any error, including the
        /// AggregateException that Wait raises, instead of rethrowing it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.Disconnect(CancellationToken.None).Wait();
                }
                catch (Exception e)
                {
                    log.Write($"Dispose: disconnect error: {e}");
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
