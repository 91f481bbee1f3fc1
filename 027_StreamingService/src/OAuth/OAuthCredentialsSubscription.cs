/*
 * Keeps a watchable credentials value for one service id up to date by combining two inputs: the
 * token registry's list of available tokens for that id and the proxy's service status. Each
 * change to either input re-runs UpdateBestMatchingToken. That method picks a token id, moves the
 * subscription to that token's state stream when the choice changes, and republishes credentials
 * through UpdateCredentials. The fields token, tokenState, availableTokens and serviceStatus are
 * shared by these callbacks, and UpdateCredentials asserts that it runs on the watchable thread.
 * Every subscription is held in one CompositeDisposable, so Dispose tears them all down together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    internal class OAuthCredentialsSubscription : IOAuthCredentialsSubscription
    {
        private readonly ILog log;
        private readonly string serviceId;
        private readonly IProxyOAuth proxyOAuth;
        private readonly IWatchableThread thread;
        private readonly CompositeDisposable disposables;
        /// <summary>
        /// When true, only tokens that the service status marks as long lived, and that the
        /// registry also holds, can be chosen. Clear then keeps the token in the registry, and
        /// UpdateCredentials never pushes the refresh token to the proxy.
        /// </summary>
        private readonly bool isLongLived;
        private readonly DisposeHandler disposeHandler;
        private readonly IDisposable serviceStatusSubscription;
        private readonly Watchable<ICredentials> watchableCredentials;
        private readonly IOAuthLoginHandler loginHandler;
        private readonly object lockObj;
        private readonly IOAuthTokenRegistry tokenRegistry;
        /// <summary>
        /// Subscription to the state of the currently chosen token. It is replaced whenever the
        /// chosen id changes and is also kept in disposables.
        /// </summary>
        private IDisposable tokenStateWatcher;
        private EOAuthTokenState tokenState;
        private IServiceStatus serviceStatus;
        private IEnumerable<OAuthTokenDetails> availableTokens;
        private IOAuthToken token;

        /// <summary>
        /// Joined to token ids with a colon whenever an id goes to the proxy, so Clear,
        /// SetLongLivedToken and UpdateCredentials all build the same form; id abc becomes abc:KZ.
        /// </summary>
        private const string kAppId = "KZ";

        public OAuthCredentialsSubscription(string serviceId, ILog log, IProxyOAuth proxyOAuth, IWatchableThread thread, IOAuthLoginHandler loginHandler, IOAuthTokenRegistry tokenRegistry, bool isLongLived)
        {
            this.serviceId = serviceId;
            this.log = log;
            this.proxyOAuth = proxyOAuth;
            this.thread = thread;
            this.loginHandler = loginHandler;
            this.tokenRegistry = tokenRegistry;
            this.isLongLived = isLongLived;

            lockObj = new object();

            disposables = new CompositeDisposable();
            disposeHandler = new DisposeHandler();
            disposables.Add(disposeHandler);

            // Starts with a default OAuthCredentials so watchers have a value before either input
            // has arrived.
            watchableCredentials = new Watchable<ICredentials>(thread, "credentials", new OAuthCredentials());
            disposables.Add(watchableCredentials);

            tokenState = EOAuthTokenState.NoToken;
            availableTokens = Enumerable.Empty<OAuthTokenDetails>();

            // Registry updates are routed through thread.ScheduleWhenNotDisposed with
            // disposeHandler, because UpdateCredentials asserts it is on the watchable thread.
            // Passing false means a changed token list republishes credentials only when the
            // chosen token changes.
            var tokenDisposable = tokenRegistry
                .AvailableTokens(this.serviceId)
                .Subscribe(tokens => thread.ScheduleWhenNotDisposed(disposeHandler, () =>
                {
                    availableTokens = tokens;

                    UpdateBestMatchingToken(false);
                }));

            disposables.Add(tokenDisposable);

            // A status change always republishes credentials, since visibility and linking come
            // from the status even when the chosen token stays the same.
            serviceStatusSubscription = this.proxyOAuth.ServiceStatus.CreateWatcher(status =>
            {
                serviceStatus = status;
                UpdateBestMatchingToken(true);
            });

            disposables.Add(serviceStatusSubscription);
        }

        private void UpdateBestMatchingToken(bool serviceStatusChanged)
        {
            var bestMatchingTokenID = GetBestMatchingTokenID();

            // The token switches when a different id is chosen (current a, best b) and clears when
            // nothing matches but a token is held (current a, best null). When both are null, or
            // best equals current, nothing changes.
            var updateToken = bestMatchingTokenID != null && bestMatchingTokenID != token?.TokenId ||
                             bestMatchingTokenID == null && token != null; // Must clear, can't set through registry

            if (updateToken)
            {
                // CompositeDisposable.Remove also disposes the removed watcher, ending the old
                // token's state stream before a new one is set up.
                if (tokenStateWatcher != null)
                    disposables.Remove(tokenStateWatcher);

                tokenStateWatcher = null;

                if (bestMatchingTokenID != null)
                {
                    // Single expects exactly one available entry with that id; the id itself was
                    // taken from availableTokens, so at least one exists.
                    var observableToken = tokenRegistry.Observe(availableTokens.Single(token => token.TokenId == bestMatchingTokenID));

                    // Each token the registry emits is paired with its own state stream. Switch
                    // drops the previous token's stream when a new token arrives, so only the
                    // latest token's state reaches the fields, and every pairing republishes
                    // credentials.
                    tokenStateWatcher = observableToken
                        .Select(token => Observable
                            .Return(token)
                            .CombineLatest(
                                token.TokenState.ToObservable(),
                                (_, state) => new
                                {
                                    Token = token,
                                    State = state
                                }))
                        .Switch()
                        .Subscribe(combo =>
                        {
                            token = combo.Token;
                            tokenState = combo.State;

                            UpdateCredentials();
                        });

                    disposables.Add(tokenStateWatcher);
                }
                else
                {
                    // With no match, the token and its state are reset here directly, because
                    // there is no registry stream to report a cleared token.
                    token = null;
                    tokenState = EOAuthTokenState.NoToken;
                }
            }

            // A registry update that keeps the same token and arrives without a status change does
            // not republish credentials.
            if (serviceStatusChanged || updateToken)
            {
                UpdateCredentials();
            }
        }

        /// <summary>
        /// Returns null when no token qualifies. In long lived mode that covers a null status, no
        /// service entry for this id, or no long lived token that the registry also holds;
        /// SingleOrDefault throws if the status lists this id twice. Otherwise the first registry
        /// entry wins, whatever the status says.
        /// </summary>
        private string GetBestMatchingTokenID()
        {
            // If we've got a long lived, server side supplied token, return that
            if (isLongLived)
            {
                return serviceStatus?.Services?
                    .SingleOrDefault(s => s.Id == serviceId)?.Tokens?
                    .Where(t => t.IsLongLived).Where(t => availableTokens.Any(availableToken => t.Id == availableToken.TokenId))
                    .Select(token => token.Id).FirstOrDefault();
            }

            // Otherwise return the first available
            var firstAvailable = availableTokens.FirstOrDefault();

            return firstAvailable?.TokenId;
        }

        public ECredentialsType Type => ECredentialsType.eOAuth;

        public IWatchable<ICredentials> Credentials => watchableCredentials;

        /// <summary>
        /// Releases the chosen token. With no token, it only logs. A short lived token is removed
        /// from the registry, and in both modes the proxy is told to clear the suffixed id.
        /// </summary>
        public Task Clear()
        {
            if (token == null)
            {
                log.With(nameof(OAuthCredentialsSubscription), nameof(Clear))
                    .Write(nameof(Clear) + "() called with no token present");

                return Task.CompletedTask;
            }

            // Kernel has a set of short lived tokens, which it forwards out to
            // UPnP AV devices, UIs, etc. Those tokens will be delivered back via
            // SetToken() The kernel doesn't have a notion of when a token expires.
            // So we notify the kernel by calling ClearShortLivedToken when we're done
            // (under the id that UpdateCredentials set it with)
            var tokenId = token.TokenId + ":" + kAppId;

            // If a token is short lived then we need to remove it from the store
            // since we would have already removed it from the kernel so the token
            // would be out of sync.
            if (!isLongLived)
            {
                tokenRegistry.Remove(token.ServiceId, token.TokenId);
            }

            return proxyOAuth.ClearShortLivedToken(serviceId, tokenId);
        }

        /// <summary>
        /// Delegates to the chosen token, so a token must have been chosen before this is called.
        /// </summary>
        public Task<string> GetAccessToken(CancellationToken cancellationToken, bool forceRefresh = false) =>
            token.GetAccessToken(cancellationToken, forceRefresh);

        /// <summary>
        /// Sends the refresh token to the proxy with the long lived flag set, under the same
        /// suffixed id form used elsewhere.
        /// </summary>
        public Task SetLongLivedToken(string tokenId, string refreshToken) =>
            proxyOAuth.SetToken(serviceId, tokenId + ":" + kAppId, refreshToken, true);

        private void UpdateCredentials()
        {
            thread.Assert();

            // Linked means the status lists this service id. When it is unlinked, the published
            // credentials are not visible, not supported and have no token, with an empty username
            // and id.
            var isLinked = serviceStatus != null && serviceStatus.Services.Any(x => x.Id == serviceId);

            if (!isLinked)
            {
                watchableCredentials.Update(new OAuthCredentials(
                    linked: true,
                    visible: false,
                    supported: false,
                    tokenState: EOAuthTokenState.NoToken,
                    username: string.Empty,
                    tokenId: string.Empty));
            }
            else
            {
                // Single throws if the status lists this id more than once.
                var status = serviceStatus.Services.Single(x => x.Id == serviceId);

                // Username and token id are blanked whenever the state is NoToken, even if a token
                // object is still held.
                var username = tokenState == EOAuthTokenState.NoToken
                    ? string.Empty
                    : token.Username;

                var tokenId = tokenState == EOAuthTokenState.NoToken
                    ? string.Empty
                    : token.TokenId;

                watchableCredentials.Update(new OAuthCredentials(
                    linked: true,
                    visible: status.Visible,
                    supported: true,
                    tokenState: tokenState,
                    username: username,
                    tokenId: tokenId));

                // A short lived refresh token is forwarded to the proxy every time credentials are
                // republished with a present token, including after status changes. Long lived
                // ones go only through SetLongLivedToken.
                if (tokenState == EOAuthTokenState.TokenPresent && !isLongLived)
                {
                    proxyOAuth.SetToken(serviceId, token.TokenId + ":" + kAppId, token.RefreshToken, false);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing the composite ends the registry, status and current token subscriptions, and
        /// disposes the credentials watchable and disposeHandler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposables.Dispose();
            }
        }
    }
}
