/*
 * Turns bearer tokens into a websocket session endpoint, published through a behavior subject that
 * the connection manager follows. A new token creates a session when not connected, or renews the
 * existing one when connected; a missing token or a suspend clears the session and publishes an
 * empty endpoint. Session creation retries with a doubling delay while a token exists, and each
 * create or renew owns a cancellation token that the next one, Disconnect or Dispose cancels so a
 * superseded result is dropped. Token changes and suspend/resume requests run on pool threads, and
 * a newer suspend/resume request cancels an older one that has not yet acted.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.JalleNex.Socket
{    
    internal class SocketSessionManager : ISocketSessionManager, IDisposable
    {
        /// <summary>
        /// Suspended stops EvaluateTokenState and NotifyFailed from reconnecting; only
        /// SetSuspended(false) with a bearer token present calls Connect to leave it.
        /// </summary>
        internal enum EConnectionState
        {
            Disconnected,
            Connecting,
            Connected,
            Suspended,
        }
        
        /// <summary>
        /// Guards bearerToken, renewUri, state, the token sources and disposed; it is held only
        /// briefly and never across an await.
        /// </summary>
        private readonly object lockObject;
        private readonly ISocketSessionsEndpoint socketSessionsEndpoint;
        private readonly string sessionEndpointUriBase;
        private readonly string wssEndpointUriBase;
        private readonly ILog log;
        private readonly IDisposable bearerTokenWatcher;
        private readonly IJalleNexAuthentication jalleNexAuthentication;
        
        /// <summary>
        /// Serializes suspend/resume steps, so their Disconnect and Connect calls start one at a
        /// time.
        /// </summary>
        private readonly object suspendResumeLock;
        private readonly int initialRetryDelayMs;
        
        /// <summary>
        /// Starts empty, so subscribers see "no session" at once; a non-empty value is the full wss
        /// URI for the connection manager.
        /// </summary>
        private readonly BehaviorSubject<string> sessionEndpointSubject; 
        
        private string bearerToken;
        private string renewUri;
        
        private EConnectionState state;
        private CancellationTokenSource connectTokenSource;
        private bool disposed;
        private CancellationTokenSource cancelSuspendResumeAction;

        public SocketSessionManager(
            IJalleNexAuthentication jalleNexAuthentication,
            ISocketSessionsEndpoint socketSessionsEndpoint,
            string sessionEndpointUriBase,
            string wssEndpointUriBase,
            int initialRetryDelayMs,
            ILog log)
        {
            this.jalleNexAuthentication = jalleNexAuthentication;
            this.socketSessionsEndpoint = socketSessionsEndpoint;
            this.sessionEndpointUriBase = sessionEndpointUriBase;
            this.wssEndpointUriBase = wssEndpointUriBase;
            this.initialRetryDelayMs = initialRetryDelayMs;

            this.lockObject = new object();
            this.suspendResumeLock = new object();
            this.log = log.With(nameof(SocketSessionManager), nameof(SocketSessionManager));

            this.sessionEndpointSubject = new BehaviorSubject<string>(string.Empty);
            this.sessionEndpointSubject.OnNext(string.Empty);
            
            // The callback records the token and snapshots the state together under the lock, then
            // evaluates on a pool thread against that snapshot rather than the state at evaluation
            // time.
            this.bearerTokenWatcher = new BearerTokenWatcher(
                jalleNexAuthentication,
                token =>
                {
		            EConnectionState currentState;
                    lock (this.lockObject)
                    {
                        this.bearerToken = token;
                        currentState = this.state;
                    }
                    Task.Run(() => EvaluateTokenState(token, currentState));
                });
        }

        public IObservable<string> SessionEndpoint => this.sessionEndpointSubject;

        /// <summary>
        /// Each call cancels the previous call's source; an earlier task that has not yet acted is
        /// skipped or throws on its cancelled token, so in a quick burst the latest request is the
        /// one that takes effect.
        /// </summary>
        public void SetSuspended(bool suspended)
        {
            var tokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = tokenSource.Token;
            lock (this.lockObject)
            {
				this.cancelSuspendResumeAction?.Cancel();
				this.cancelSuspendResumeAction?.Dispose();
				this.cancelSuspendResumeAction = tokenSource;
            }
			
            Task.Run(() =>
                     {
	                     lock (this.suspendResumeLock)
	                     {
		                     cancellationToken.ThrowIfCancellationRequested();
		                     
		                     if (suspended)
		                     {
			                     this.Disconnect(EConnectionState.Suspended);
		                     }
		                     else
		                     {
			                     bool shouldConnect;
			                     lock (this.lockObject)
			                     {
				                     // Without a token no session can be created, so no Connect is
				                     // made.
				                     shouldConnect = !string.IsNullOrEmpty(this.bearerToken);
			                     }
			                     if (shouldConnect)
			                     {
				                     this.Connect();                                 
			                     }
		                     }
	                     }
                     }, 
                     cancellationToken);
        }
        
        /// <summary>
        /// Called by the connection manager when socket connects time out; it starts a fresh
        /// session, which first publishes an empty endpoint, unless suspended.
        /// </summary>
        public void NotifyFailed()
        {
            lock (this.lockObject)
            {
                if (this.state == EConnectionState.Suspended)
                {
                    return;
                }
            }
            
            this.Connect();
        }
        
        /// <summary>
        /// Decides from the state captured when the token arrived: Connected renews the existing
        /// session with the new token, any other state creates a session, and an empty token ends
        /// the session as Disconnected.
        /// </summary>
        private void EvaluateTokenState(string token, EConnectionState currentState)
        {
            lock (this.lockObject)
            {
                if (this.disposed || currentState == EConnectionState.Suspended)
                {
                    return;
                }
            }

            if (!string.IsNullOrEmpty(token))
            {
                if (currentState != EConnectionState.Connected)
                {
                    this.Connect();
                }
                else
                {
                    this.Renew();
                }
                return;
            }
            
            this.Disconnect(EConnectionState.Disconnected);
        }
        
        /// <summary>
        /// Clears renewUri and publishes an empty endpoint first, so the connection manager drops
        /// its socket before the new session exists. If RetryCreateSession returns null because the
        /// token vanished, or cancellation hits, nothing more is published and the state stays
        /// Connecting.
        /// </summary>
        private async void Connect()
        {
            lock (this.lockObject)
            {
                this.state = EConnectionState.Connecting;
                this.renewUri = string.Empty;
            }
            
            this.sessionEndpointSubject.OnNext(string.Empty);
            
            CancellationToken token = this.CreateConnectToken().Token;

            // Session creation posts to the session base plus /ws/sessions.
            var uri = $"{this.sessionEndpointUriBase}/ws/sessions";
            var response = await this.RetryCreateSession(new Uri(uri), token);

            if (response != null && !token.IsCancellationRequested)
            {
                // The hrefs are relative: the connect link is appended to the wss base and the
                // self link to the session base. Single throws if either relation is missing or
                // appears more than once.
                var socketEndpoint = this.wssEndpointUriBase + response.Endpoints
                    .Single(e => e.Relation == "connect")
                    .Endpoint;
                    
                var renewEndpoint = this.sessionEndpointUriBase + response.Endpoints
                    .Single(e => e.Relation == "self")
                    .Endpoint;
                    
                // State and renew URI are set before the endpoint is published, so a token change
                // seen after publishing takes the renew path.
                lock (this.lockObject)
                {
                    this.state = EConnectionState.Connected;
                    this.renewUri = renewEndpoint;
                }
                    
                this.sessionEndpointSubject.OnNext(socketEndpoint);
            }
        }

        /// <summary>
        /// Renews the current session at renewUri with the latest token. On any failure other than
        /// its own cancellation it requests a token renewal when the server rejected the token,
        /// then falls back to creating a new session.
        /// </summary>
        private async void Renew()
        {
            Uri uri;
            string token;
            lock (this.lockObject)
            {
                Do.Assert(this.state == EConnectionState.Connected, "Renew(): not connected!");
                Do.Assert(!string.IsNullOrEmpty(this.bearerToken), "Renew(): no bearer token!");
                Do.Assert(!string.IsNullOrEmpty(this.renewUri), "Renew(): no renew uri!");
                
                uri = new Uri(this.renewUri);
                token = this.bearerToken;
            }

            // Shares connectTokenSource with Connect, so a renew cancels an in-flight session
            // creation and is itself cancelled by the next Connect, Disconnect or Dispose.
            CancellationToken cancelToken = this.CreateConnectToken().Token;

            try
            {
                await this.socketSessionsEndpoint.Renew(uri, token, cancelToken);
            }
            catch (Exception e)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                this.log.Write($"Failed to renew session: {e}");

                if (e is InvalidTokenException)
                {
                    this.jalleNexAuthentication.TryRenewToken();
                }
                
                this.Connect();
            }
        }
        
        /// <summary>
        /// Cancels any in-flight create or renew, records the target state (Disconnected or
        /// Suspended) and publishes an empty endpoint, which makes the connection manager close its
        /// socket.
        /// </summary>
        private void Disconnect(EConnectionState state)
        {
            lock (this.lockObject)
            {
                this.connectTokenSource?.Cancel();
                this.connectTokenSource?.Dispose();
                this.connectTokenSource = null;

                this.state = state;
                this.renewUri = string.Empty;
            }
            
            this.sessionEndpointSubject.OnNext(string.Empty);
        }
        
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
        /// Rereads the bearer token on every attempt, so a renewed token is used, and returns null
        /// as soon as no token is present. The delay doubles before each wait: with 1000 ms it
        /// waits 2000, 4000, 8000 ms and so on for as long as attempts fail.
        /// </summary>
        private async Task<SocketSessionsConnectResponse> RetryCreateSession(
            Uri endpoint,
            CancellationToken cancellationToken)
        {
            SocketSessionsConnectResponse result = null;
            var retryDelay = this.initialRetryDelayMs;
            var attempts = 1;
            while (result == null && !cancellationToken.IsCancellationRequested)
            {
                string currentBearerToken;
                lock (this.lockObject)
                {
                    currentBearerToken = this.bearerToken;
                }
                
                if (!string.IsNullOrEmpty(currentBearerToken))
                {
                    try
                    {
                        result = await this.socketSessionsEndpoint.Connect(endpoint, currentBearerToken, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        this.log.Write($"Failed to connect session: {e}, attempt: {attempts}");
                        // A rejected token requests a renewal; the next attempt uses whatever
                        // bearerToken holds by then.
                        if (e is InvalidTokenException)
                        {
                            this.jalleNexAuthentication.TryRenewToken();
                        }
                    }
                    
                    // If failure, delay and allow retry.
                    if (result == null && !cancellationToken.IsCancellationRequested)
                    {
                        retryDelay *= 2;
                        attempts++;
                        await Task.Delay(retryDelay);
                    }
                }
                else
                {
                    return null;
                }
            }

            return result;
        }
        
        /// <summary>
        /// disposed is set first so EvaluateTokenState calls already queued return early; then
        /// pending suspend/resume work and any create or renew are cancelled, token watching stops
        /// and the endpoint subject is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this.lockObject)
                {
                    this.disposed = true;

					this.cancelSuspendResumeAction?.Cancel();
					this.cancelSuspendResumeAction?.Dispose();
					this.cancelSuspendResumeAction = null;

					this.bearerTokenWatcher.Dispose();

                    this.connectTokenSource?.Cancel();
                    this.connectTokenSource?.Dispose();
                    this.connectTokenSource = null;

					this.sessionEndpointSubject.Dispose();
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
