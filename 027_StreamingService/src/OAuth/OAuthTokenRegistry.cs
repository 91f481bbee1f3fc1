/*
 * Keeps OAuth tokens for each service, saves them through secure storage and publishes them as
 * observables. Each registered service id gets a TokenStore. On creation the store loads the saved
 * token details, rebuilds live tokens with that service's factory and wraps each one in a
 * TokenWatcher keyed by token id. Registering, removing or renewing a token rebuilds the detail
 * list, saves it and pushes it to AvailableTokens subscribers. Every public call except
 * RegisterService looks up the store by service id, so RegisterService must run for that id first.
 * The registry owns the stores and disposes them when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using meldaTo;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace StreamingService.OAuth
{
    public class OAuthTokenRegistry : IOAuthTokenRegistry, IDisposable
    {
        private readonly IOAuthTokenSecureStorage storage;
        /// <summary>
        /// Holds every store created here, including one replaced by a later RegisterService for
        /// the same id, so all of them are disposed with the registry.
        /// </summary>
        private readonly CompositeDisposable disposables;
        private readonly ILog log;
        /// <summary>
        /// Locked in both RegisterService and GetStore, so a lookup never sees the dictionary
        /// halfway through an update.
        /// </summary>
        private readonly IDictionary<string, TokenStore> tokenStores;

        public OAuthTokenRegistry(IOAuthTokenSecureStorage storage, ILog log)
        {
            this.storage = storage;
            this.log = log;

            this.disposables = new CompositeDisposable();
            this.tokenStores = new Dictionary<string, TokenStore>();
        }

        /// <summary>
        /// Creates a new store, which loads saved tokens from storage straight away. Calling this
        /// again for the same id replaces the lookup entry, while the earlier store stays in
        /// disposables until the registry is disposed.
        /// </summary>
        public void RegisterService(string serviceId, IOAuthLoginHandler handler, IOAuthTokenFactory factory)
        {
            lock(tokenStores)
            {
                var usedStore = new TokenStore(serviceId, factory, this.storage, this.log);
                tokenStores[serviceId] = usedStore;
                this.disposables.Add(usedStore);
            }
        }

        public IObservable<IEnumerable<OAuthTokenDetails>> AvailableTokens(string serviceId)
        {
            return this.GetStore(serviceId).AvailableTokens;
        }

        public void Register(IOAuthToken token)
        {
            this.GetStore(token.ServiceId).Register(token);
        }

        public void Remove(string serviceId, string tokenId)
        {
            this.GetStore(serviceId).Remove(tokenId);
        }

        public void RemoveAll(string serviceId)
        {
            this.GetStore(serviceId).RemoveAll();
        }

        public bool IsServiceLoggedIn(string serviceId)
        {
            return this.GetStore(serviceId).IsLoggedIn();
        }

        public IObservable<IOAuthToken> Observe(OAuthTokenDetails token)
        {
            return this.GetStore(token.ServiceId).Observe(token);
        }

        /// <summary>
        /// Throws KeyNotFoundException when the service id was never registered.
        /// </summary>
        private TokenStore GetStore(string serviceId)
        {
            lock(tokenStores)
            {
                return tokenStores[serviceId];
            }
        }

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposables.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Owns the watchers for one service and uses the tokenWatchers dictionary as its lock.
        /// Monitor locks are reentrant, so RemoveAll can call DoRemove, which takes the same lock
        /// again, without deadlocking.
        /// </summary>
        private class TokenStore : IDisposable
        {
            /// <summary>
            /// Starts with an empty sequence, so a subscriber that arrives before any load or
            /// change still gets a value at once.
            /// </summary>
            private readonly BehaviorSubject<IEnumerable<OAuthTokenDetails>> availableTokens;
            private readonly IOAuthTokenSecureStorage storage;
            private readonly string serviceId;
            private readonly ILog log;
            private readonly IOAuthTokenFactory tokenFactory;
            private readonly IDictionary<string, TokenWatcher> tokenWatchers;

            public TokenStore(string serviceId,
                              IOAuthTokenFactory tokenFactory,
                              IOAuthTokenSecureStorage storage,
                              ILog log)
            {
                this.serviceId = serviceId;
                this.tokenFactory = tokenFactory;
                this.storage = storage;
                this.log = log;

                this.tokenWatchers = new Dictionary<string, TokenWatcher>();
                this.availableTokens = new BehaviorSubject<IEnumerable<OAuthTokenDetails>>(Enumerable.Empty<OAuthTokenDetails>());
                // Stored tokens are live as soon as the constructor returns. Each loaded token
                // goes through Register, so storage is rewritten once per loaded token.
                this.Load();
            }

            public IObservable<IEnumerable<OAuthTokenDetails>> AvailableTokens => this.availableTokens;

            /// <summary>
            /// For a new id, GetOrCreate receives the incoming token itself as its factory, so the
            /// new watcher already holds this instance and the check skips UpdateToken. The
            /// comparison is by reference: a distinct instance with a known id counts as a renewal.
            /// </summary>
            public void Register(IOAuthToken token)
            {
                var watcher = this.GetOrCreate(token.TokenId, () => token);
                if (watcher.TokenSubject.Value != token)
                {
                    //if we matched the token by id, then this is a renewed token (so updating tokenSubjects
                    //will keep all downstream holders of this token details updated with new tokens, etc)
                    watcher.UpdateToken(token);
                }
                // Saves and publishes after every registration, even when nothing changed.
                this.OnTokensUpdated();
            }

            /// <summary>
            /// An unknown id removes nothing, but the set is still saved and published again.
            /// </summary>
            public void Remove(string tokenId)
            {
                this.DoRemove(tokenId);
                this.OnTokensUpdated();
            }

            public void RemoveAll()
            {
                lock(this.tokenWatchers)
                {
                    // The keys are copied first because removing from a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    var tokensToRemove = this.tokenWatchers.Keys.ToArray();
                    foreach (var t in tokensToRemove)
                    {
                        this.DoRemove(t);
                    }
                }
                this.OnTokensUpdated();
            }

            /// <summary>
            /// Returns the watcher's BehaviorSubject, so a subscriber gets the current token and
            /// then every replacement pushed by UpdateToken. When the id is missing, a token is
            /// built from the details and tracked, but nothing is saved or published here.
            /// </summary>
            public IObservable<IOAuthToken> Observe(OAuthTokenDetails token)
            {
                // Ensures subscriptions made after the observable is set up will start with the saved detail
                var watcher = this.GetOrCreate(token.TokenId, () => this.tokenFactory.Create(token));
                return watcher.TokenSubject;
            }

            public bool IsLoggedIn()
            {
                // True when at least one watcher last saw TokenPresent or TokenRefreshInProgress.
                // An empty store returns false.
                return this.tokenWatchers.Any(tw => tw.Value.State == EOAuthTokenState.TokenPresent || tw.Value.State == EOAuthTokenState.TokenRefreshInProgress);
            }

            /// <summary>
            /// Disposing the watcher also calls Clear on its current token and disposes its
            /// subject.
            /// </summary>
            private void DoRemove(string tokenId)
            {
                lock(this.tokenWatchers)
                {
                    if (this.tokenWatchers.TryGetValue(tokenId, out var token))
                    {
                        this.tokenWatchers.Remove(tokenId);
                        token.Dispose();
                    }
                }
            }

            /// <summary>
            /// Every token is created during ToArray, before any Register runs. A failure in
            /// reading or creating tokens therefore leaves the store empty, and it is logged
            /// instead of rethrown.
            /// </summary>
            private void Load()
            {
                try
                {
                    var tokens = this.storage.GetTokens(this.serviceId)
                                             .Select(token => this.tokenFactory.Create(token))
                                             .ToArray();
                    foreach (var token in tokens)
                    {
                        this.Register(token);
                    }
                }
                catch(Exception ex)
                {
                    this.log?.With("TokenStore", "Load")?.Write("Failed to load token store", ex);
                }
            }

            /// <summary>
            /// The factory runs only when the id is missing, and it runs under the lock, so two
            /// callers with the same id share one watcher.
            /// </summary>
            private TokenWatcher GetOrCreate(string tokenId, Func<IOAuthToken> factory)
            {
                lock(this.tokenWatchers)
                {
                    if (!this.tokenWatchers.TryGetValue(tokenId, out var token))
                    {
                        var newTokenInstance = factory();
                        token = new TokenWatcher(newTokenInstance, this.OnRefreshTokenRenewed);
                        this.tokenWatchers[tokenId] = token;
                    }
                    return token;
                }
            }

            /// <summary>
            /// Saves and publishes the same snapshot array. This runs under the lock, and the
            /// store is saved even when the set is empty.
            /// </summary>
            private void OnTokensUpdated()
            {
                lock(this.tokenWatchers)
                {
                    // Details are built from each watcher's current token, so a renewed token's
                    // values are the ones saved.
                    var allTokens = this.tokenWatchers.Values.Select(tw => new OAuthTokenDetails(tw.Token)).ToArray();
                    this.storage.SetTokens(this.serviceId, allTokens);
                    this.availableTokens.OnNext(allTokens);
                }
            }

            /// <summary>
            /// Called by a watcher when its token's RefreshTokenSubject emits, so the token's new
            /// details are saved and published.
            /// </summary>
            private void OnRefreshTokenRenewed(IOAuthToken token)
            {
                this.OnTokensUpdated();
            }

            #region IDisposable

            /// <summary>
            /// Disposing disposes every token without clearing it, so the saved set stays for the
            /// next start.
            /// </summary>
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    lock(this.tokenWatchers)
                    {
                        foreach (var watcher in this.tokenWatchers.Values)
                        {
                            watcher.Token.Dispose();
                        }
                    }
                }
            }

            #endregion

            /// <summary>
            /// Holds the current token for one id in a BehaviorSubject and copies that token's
            /// refresh events and state into the store.
            /// </summary>
            private class TokenWatcher : IDisposable
            {
                private readonly BehaviorSubject<IOAuthToken> tokenSubject;
                private readonly Action<IOAuthToken> onRefreshTokenRenewed;
                private IDisposable refreshTokenSubscription;
                private IDisposable stateSubscription;
                /// <summary>
                /// Last value seen from the current token's TokenState, read by IsLoggedIn. It
                /// keeps the enum's default value until the first emission.
                /// </summary>
                private EOAuthTokenState state;

                public TokenWatcher(IOAuthToken token, Action<IOAuthToken> onRefreshTokenRenewed)
                {
                    this.onRefreshTokenRenewed = onRefreshTokenRenewed;
                    this.tokenSubject = new BehaviorSubject<IOAuthToken>(token);
                    // The lambda captures this token instance, so the store is told which token
                    // was renewed.
                    this.refreshTokenSubscription = token.RefreshTokenSubject.Subscribe(_ => onRefreshTokenRenewed(token));
                    this.stateSubscription = token.TokenState.ToObservable().Subscribe(s => this.state = s);
                }

                public BehaviorSubject<IOAuthToken> TokenSubject => this.tokenSubject;

                public IOAuthToken Token => this.tokenSubject.Value;

                public EOAuthTokenState State => this.state;

                public void UpdateToken(IOAuthToken newToken)
                {
                    // The subscriptions move to the new token before OnNext. The old token is
                    // disposed only after subscribers have received its replacement.
                    var old = this.tokenSubject.Value;
                    this.refreshTokenSubscription?.Dispose();
                    this.refreshTokenSubscription = newToken.RefreshTokenSubject.Subscribe(_ => this.onRefreshTokenRenewed(newToken));
                    this.stateSubscription?.Dispose();
                    this.stateSubscription = newToken.TokenState.ToObservable().Subscribe(s => this.state = s);
                    this.tokenSubject.OnNext(newToken);
                    old.Dispose();
                }

                #region IDisposable

                public void Dispose()
                {
                    this.Dispose(true);
                    GC.SuppressFinalize(this);
                }

                protected virtual void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        // Clear runs before the subject is disposed because reading Value after
                        // disposal throws ObjectDisposedException.
                        this.tokenSubject.Value?.Clear();
                        this.tokenSubject.Dispose();
                        this.refreshTokenSubscription?.Dispose();
                        this.refreshTokenSubscription = null;
                        this.stateSubscription?.Dispose();
                        this.stateSubscription = null;
                    }
                }

                #endregion
            }
        }
    }
}
