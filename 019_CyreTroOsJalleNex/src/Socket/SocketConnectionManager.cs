/*
 * Keeps one websocket connection open to whatever endpoint the session manager currently
 * publishes, connecting when the endpoint is non-empty and tearing down when it is empty. Each
 * endpoint change is handled on a pool thread, and each connect attempt owns a cancellation token
 * that a later connect, Disconnect or Dispose cancels, so a superseded attempt's socket is
 * disposed instead of installed. An installed socket forwards non-close messages to the handler
 * and treats an unexpected close or listen error as a cue to reconnect. Sends made before a socket
 * exists are queued as unstarted tasks and started once one is installed. When retries time out
 * without cancellation, the state becomes Failed and the session manager is told.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.WebSockets;

namespace CyreTro.Os.JalleNex.Socket
{
    internal class SocketConnectionManager : IDisposable
    {
        /// <summary>
        /// Connected gates direct sends in Send and is the only state from which OnDisconnected
        /// reconnects; Failed is set only when retries ran out without cancellation.
        /// </summary>
        internal enum EConnectionState
        {
            Disconnected,
            Connecting,
            Connected,
            Failed,
        }
        
        /// <summary>
        /// Fixed pause after each failed socket connect attempt.
        /// </summary>
        private readonly int retryDelayMs;
        /// <summary>
        /// Elapsed time after which RetryConnectClient stops; it is checked only after an attempt
        /// finishes, so an attempt in flight can run past it.
        /// </summary>
        private readonly int retryTimeoutMs;
        
        private readonly ISocketSessionManager sessionManager;
        private readonly IDisposable endpointSubscription;
        private readonly IClientWebSocketFactory socketFactory;

        /// <summary>
        /// Guards state, socketClient, sessionEndpoint, pendingMessages, connectTokenSource and
        /// disposed across the pool threads that run endpoint changes, connects and listen
        /// callbacks.
        /// </summary>
        private readonly object lockObject;
        private readonly ILog log;
        
        private EConnectionState state;
        
        /// <summary>
        /// Unstarted Task&lt;Task&gt; instances created by Send while not connected; Connect starts
        /// each once, after installing a new socket, then clears the list.
        /// </summary>
        private readonly List<Task> pendingMessages;
        private readonly Action<WebSocketMessage> messageHandler;
        private WebSocketClientConnection socketClient;

        private string sessionEndpoint;
        private CancellationTokenSource connectTokenSource;
        private bool disposed;

        public SocketConnectionManager(
            ISocketSessionManager sessionManager,
            IClientWebSocketFactory socketFactory,
            ILog log,
            int retryDelayMs,
            int retryTimeoutMs,
            Action<WebSocketMessage> messageHandler)
        {
            this.sessionManager = sessionManager;
            this.socketFactory = socketFactory;
            this.retryDelayMs = retryDelayMs;
            this.retryTimeoutMs = retryTimeoutMs;
            this.messageHandler = messageHandler;

            this.lockObject = new object();
            this.pendingMessages = new List<Task>();
            this.log = log.With(nameof(SocketConnectionManager), nameof(SocketConnectionManager));
            this.state = EConnectionState.Disconnected;

            // Each endpoint is stored under the lock first so Connect reads the newest value, then
            // evaluated on a pool thread so the publisher does not wait for connect work.
            this.endpointSubscription = this.sessionManager.SessionEndpoint.Subscribe(
                (endpoint) => 
                    {
                        lock (this.lockObject)
                        {
                            this.sessionEndpoint = endpoint;    
                        }
                        
                        Task.Run(() => this.EvaluateEndpointState(endpoint));
                    });
        }
        
        /// <summary>
        /// Sends directly when Connected; otherwise returns a task that stays pending until a later
        /// connection installs a socket and the queued send runs on it.
        /// </summary>
        public Task Send(WebSocketMessage message, CancellationToken token)
        {
            Task t;
            lock (this.lockObject)
            {
                if (state == EConnectionState.Connected)
                {
                    return this.socketClient.Send(message, token);
                }
                
                // The outer task is created unstarted, so it reads socketClient only when started,
                // which happens inside Connect's lock after the new client is assigned.
                var messageTask = new Task<Task>(() => this.socketClient.Send(message, token));
                this.pendingMessages.Add(messageTask);
                
                // Unwrap gives a proxy that completes with the inner Send task, so callers await
                // the actual send rather than just its start.
                t = messageTask.Unwrap();
            }
            
            return t;
        }

        /// <summary>
        /// Non-empty starts a connect, empty tears down; Connect itself rereads the latest stored
        /// endpoint rather than using this argument.
        /// </summary>
        private void EvaluateEndpointState(string endpoint)
        {
            if (!string.IsNullOrEmpty(endpoint))
            {
                this.Connect();
                return;
            }
            
            this.Disconnect();
        }
        
        /// <summary>
        /// Runs from the listen callbacks; it reconnects only if the state is still Connected, so a
        /// close arriving after Disconnect or during another connect does not start an extra
        /// attempt.
        /// </summary>
        private void OnDisconnected()
        {
            var reconnect = false;
            lock (this.lockObject)
            {
                if (this.state == EConnectionState.Connected)
                {
                    // If not intending to connect and disconnect, 
                    // we attempt to reconnect.
                    reconnect = true;
                    this.state = EConnectionState.Connecting;
                }
            }

            if (reconnect)
            {
                this.Connect();
            }
        }
        
        /// <summary>
        /// Runs as async void, so callers neither wait for it nor see its exceptions. It takes the
        /// current socket out under the lock, disposes it, dials a fresh client, and then decides
        /// under the lock whether the result may be installed.
        /// </summary>
        private async void Connect()
        {
            WebSocketClientConnection currentClient;
            string endpoint;
            lock (this.lockObject)
            {
                // After Dispose no new connection is started.
                if (this.disposed)
                {
                    return;
                }
                
                this.state = EConnectionState.Connecting;
                
                currentClient = this.socketClient;
                this.socketClient = null;
                endpoint = this.sessionEndpoint;
            }
            
            // Disposing outside the lock keeps socket teardown from blocking Send and the other
            // lock users.
            currentClient?.Dispose();

            // With an empty endpoint the state stays Connecting with no socket, and queued sends
            // wait for a later endpoint.
            if (!string.IsNullOrEmpty(endpoint))
            {
                // Creating this token cancels any earlier attempt's token, so only the newest
                // attempt can install its socket.
                CancellationToken token = this.CreateConnectToken().Token;

                var success = false;
                var client = new WebSocketClientConnection(this.socketFactory, false, this.log);
                try
                {
                    success = await this.RetryConnectClient(client, new Uri(endpoint), token);
                }
                finally
                {
                    if (success)
                    {
                        lock (lockObject)
                        {
                            // A cancelled token means a disconnect, dispose or newer endpoint
                            // replaced this attempt, so its socket is not installed.
                            success = !token.IsCancellationRequested;
                            if (success)
                            {
                                // Usually null because Connect cleared it, but a socket installed
                                // by an older attempt before this attempt's token existed is
                                // replaced and disposed here.
                                this.socketClient?.Dispose();
                                this.socketClient = client;
                                // Both callbacks capture this attempt's token, so close or error
                                // events from a socket retired by a later connect, Disconnect or
                                // Dispose are ignored.
                                this.socketClient.Listen(
                                    (m) =>
                                        {
                                            if (m.MessageType == EWebSocketMessageType.Close)
                                            {
                                                if (!token.IsCancellationRequested)
                                                {
                                                    // Remote didn't close the socket deliberately. Act as if error.
                                                    this.log.Write("Socket received unexpected close message.  Reconnecting.");
                                                    this.OnDisconnected();                                                    
                                                }
                                            }
                                            else
                                            {                                                
                                                this.messageHandler(m);
                                            }
                                        },
                                    (e) =>
                                        {
                                            // Swallow error, and reconnect, if error wasn't triggered by cancellation.
                                            if (!token.IsCancellationRequested)
                                            {
                                                this.log.Write($"Socket listen threw unexpected error.  Attempt reconnect. Error: {e}");
                                                this.OnDisconnected();
                                            }
                                        });
                            
                                // Queued sends start only after socketClient points at the new
                                // client, so their deferred reads of socketClient find a client.
                                if (this.pendingMessages.Any())
                                {
                                    foreach (Task task in this.pendingMessages)
                                    {
                                        task.Start();
                                    }
                            
                                    this.pendingMessages.Clear();
                                }
                            
                                this.state = EConnectionState.Connected;
                            }
                        }
                    }
                    else if (!token.IsCancellationRequested)
                    {
                        lock (this.lockObject)
                        {
                            this.state = EConnectionState.Failed;
                        }
                        
                        this.sessionManager.NotifyFailed();
                    }
                }

                // Covers both a dial that failed or timed out and a successful one that
                // cancellation vetoed.
                if (!success)
                {
                    client.Dispose();
                }                
            }          
        }

        /// <summary>
        /// Cancels the in-flight attempt so it cannot install its socket, and drops the current
        /// one; queued sends remain queued for a later connection.
        /// </summary>
        private void Disconnect()
        {
            WebSocketClientConnection currentClient;
            lock (this.lockObject)
            {
                this.connectTokenSource?.Cancel();
                this.connectTokenSource?.Dispose();
                this.connectTokenSource = null;

                currentClient = this.socketClient;
                this.socketClient = null;
                this.state = EConnectionState.Disconnected;
            }
            
            currentClient?.Dispose();
        }

        /// <summary>
        /// Swaps in a new source under the lock, cancelling and disposing the previous one, so at
        /// most one attempt holds an uncancelled token.
        /// </summary>
        private CancellationTokenSource CreateConnectToken()
        {
            var tokenSource = new CancellationTokenSource();
            lock (this.lockObject)
            {
                this.connectTokenSource?.Cancel();
                this.connectTokenSource?.Dispose();
                this.connectTokenSource = tokenSource;
            }

            return tokenSource;
        }
        
        /// <summary>
        /// Retries client.Connect with a fixed pause until it succeeds, the token is cancelled or
        /// the timeout passes, measured from the first attempt. With the 1000 ms delay and 30000 ms
        /// timeout from SocketManager, attempts that fail at once give roughly 30 tries before it
        /// returns false.
        /// </summary>
        private async Task<bool> RetryConnectClient(
            IWebSocketClientConnection client,
            Uri connectUri,
            CancellationToken cancellationToken)
        {
            var connectSuccess = false;
            DateTime startTime = DateTime.Now;
            var attempts = 1;
            var timedOut = false;
            Exception lastError = null;

            // Cancellation is checked only between attempts; the Task.Delay below is not given the
            // token, so a cancel waits out the current pause.
            while (!connectSuccess && !timedOut && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await client.Connect(connectUri, cancellationToken);
                    connectSuccess = true;
                }
                catch (Exception e)
                {
                    lastError = e;
                    this.log.Write(
                        $"Failed to connect client socket, attempt: {attempts}");
                    attempts++;
                    // If failure, delay and allow retry.
                    await Task.Delay(this.retryDelayMs);
                }

                timedOut = (DateTime.Now - startTime).TotalMilliseconds >= this.retryTimeoutMs;
            }
            
            if (lastError != null)
            {
                this.log.Write($"Socket connect failure: last error: {lastError}");
            }

            return connectSuccess;
        }
        
        /// <summary>
        /// Sets disposed so later Connect calls return early, cancels any attempt in flight, stops
        /// following endpoint changes and disposes the installed socket.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this.lockObject)
                {
                    this.disposed = true;
                    
                    this.connectTokenSource?.Cancel();
                    this.connectTokenSource?.Dispose();
                    this.connectTokenSource = null;
                
                    this.endpointSubscription.Dispose();
                
                    this.socketClient?.Dispose();
                    this.socketClient = null;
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
