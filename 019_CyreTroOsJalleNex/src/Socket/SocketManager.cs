/*
 * Public entry point that wires a session manager to a connection manager and exposes received
 * socket messages as an observable. Start builds both: the session manager obtains a session
 * endpoint whenever a bearer token is present, and the connection manager keeps a socket open to
 * that endpoint, pushing each non-close message into the subject. Suspend and Resume are forwarded
 * to the session manager, whose endpoint changes in turn make the connection manager connect or
 * disconnect. Send requires Start to have run and does not wait for the send to finish.
 */
using System;
using System.Reactive.Subjects;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.Socket
{    
    public class SocketManager : ISocketManager, IDisposable
    {
        /// <summary>
        /// Fixed pause between socket connect attempts.
        /// </summary>
        private const int kSocketRetryDelayMs = 1000;
        /// <summary>
        /// Retry window for one socket connect cycle; once it passes, the connection manager
        /// reports failure to the session manager.
        /// </summary>
        private const int kSocketTimeoutMs = 30 * 1000;
        /// <summary>
        /// Base for session creation backoff; it is doubled before every wait, so the first retry
        /// waits 2000 ms, the next 4000 ms.
        /// </summary>
        private const int kSessionInitialDelayMs = 1000;
        
        private readonly IJalleNexAuthentication jalleNexAuthentication;
        private readonly ISocketSessionsEndpoint socketSessionsEndpoint;
        private readonly IClientWebSocketFactory socketFactory;
        private readonly string sessionEndpointUriBase;
        private readonly string wssEndpointUriBase;
        private readonly ILog log;
        private readonly Subject<WebSocketMessage> subject;

        private SocketConnectionManager socketConnectionManager;
        private SocketSessionManager socketSessionManager;
        
        public SocketManager(
            IJalleNexAuthentication jalleNexAuthentication,
            ISocketSessionsEndpoint socketSessionsEndpoint,
            IClientWebSocketFactory socketFactory,
            string sessionEndpointUriBase,
            string wssEndpointUriBase,
            ILog log)
        {
            this.jalleNexAuthentication = jalleNexAuthentication;
            this.socketSessionsEndpoint = socketSessionsEndpoint;
            this.socketFactory = socketFactory;
            this.sessionEndpointUriBase = sessionEndpointUriBase;
            this.wssEndpointUriBase = wssEndpointUriBase;
            this.log = log.With(nameof(SocketManager), nameof(SocketManager));
            this.subject = new Subject<WebSocketMessage>();
        }
        
        /// <summary>
        /// A plain Subject, so subscribers only see messages that arrive after they subscribe.
        /// </summary>
        public IObservable<WebSocketMessage> ReceivedMessages => this.subject;

        /// <summary>
        /// Gets a session whenever there is a bearer token and keeps its socket connected. Call it
        /// once, on the watchable thread.
        /// </summary>
        public void Start()
        {
            this.socketSessionManager = new SocketSessionManager(this.jalleNexAuthentication, this.socketSessionsEndpoint,
                this.sessionEndpointUriBase, this.wssEndpointUriBase, kSessionInitialDelayMs, this.log);
            this.socketConnectionManager = new SocketConnectionManager(this.socketSessionManager, this.socketFactory, this.log,
                kSocketRetryDelayMs, kSocketTimeoutMs, this.subject.OnNext);
        }

        /// <summary>
        /// Before Start this does nothing, because the session manager does not exist yet.
        /// </summary>
        public void Suspend()
        {
            this.socketSessionManager?.SetSuspended(true);
        }

        public void Resume()
        {
            this.socketSessionManager?.SetSuspended(false);
        }

        public void Send(WebSocketMessage message)
        {
            Do.Assert(this.socketConnectionManager != null, "Not started!");
			// The returned task is not awaited; a send made before a connection exists is queued
			// and runs once one is installed.
			this.socketConnectionManager.Send(message, System.Threading.CancellationToken.None);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The connection manager is disposed first, so it unsubscribes from the endpoint
                // observable before the session manager disposes that subject.
                this.socketConnectionManager?.Dispose();
				this.socketSessionManager?.Dispose();
				this.subject.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
