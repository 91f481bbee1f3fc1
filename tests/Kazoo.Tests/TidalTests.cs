/*
 * Runs the TIDAL OAuth device-code login against the host's Tidal service. The resulting access
 * and refresh tokens are kept in a TokenSubscription, which a TidalOAuthAuthenticator uses to open
 * a media endpoint. Sessions on that endpoint then search on the watchable thread. Other tests
 * expire the access token or revoke the refresh token at the host to check that a refresh is made,
 * or that a refused refresh comes back as a RestError.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Tidal;
using CyreTro.Tidal.MediaEndpoint;
using meldaTo;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// TIDAL (023, 024) against its stand-in: the device-code login, then the media endpoint that
    /// the login's token opens, browsing, searching and favouriting through its sessions.
    /// </summary>
    [Collection("Mvx")] // sets the process-wide service addresses, as the booted core's tests do
    public class TidalTests : IDisposable
    {
        /// <summary>
        /// Bounds every blocking wait in these tests, in milliseconds.
        /// </summary>
        private const int kTimeoutMs = 10000;

        private readonly WebServicesHost iHost;
        private readonly TestWatchableThread iThread;
        private readonly TidalOAuthHandler iHandler;
        private readonly TokenSubscription iSubscription;
        private IStreamingServiceMediaEndpoint iEndpoint;

        public TidalTests()
        {
            iHost = WebServicesHost.Start();
            iThread = new TestWatchableThread();
            // Both TIDAL base addresses point at the host before the handler's RestApi is built
            // from the auth address.
            TidalSessionOptions.kDefaultBaseUri = TidalSessionOptions.kDefaultAuthBaseUri = iHost.UriOf("tidal").ToString();
            iHandler = new TidalOAuthHandler(new RestApi(TidalSessionOptions.kDefaultAuthBaseUri, new Log(), "TIDAL", new HttpClient()),
                new TidalOAuthHandler.Options("YOUR_TIDAL_CLIENT_ID", "", "r_usr+w_usr", "https://www.vendor.example/signin-oidc"));
            // Starts with no tokens. SignIn fills both of them.
            iSubscription = new TokenSubscription(iHandler);
        }

        public void Dispose()
        {
            // The endpoint is null if SignIn never ran or failed before creating it.
            iEndpoint?.Dispose();
            iThread.Dispose();
            iHost.Dispose();
        }

        /// <summary>
        /// The host's Tidal service, used to approve device codes and to expire or revoke tokens.
        /// </summary>
        private Tidal Service => iHost.Service<Tidal>();

        [Fact]
        public void DeviceCodeLoginReachesTokenAndSession()
        {
            SignIn();

            Assert.Equal("listener@example.com", iHandler.GetUsernameForToken(iSubscription.AccessToken, CancellationToken.None).Result);
            Assert.Equal("TIDAL", iEndpoint.Name);
        }

        [Fact]
        public void SearchFindsAlbumsByTitle()
        {
            SignIn();
            var session = CreateSession();
            var tags = new TagManager();

            // Searching albums for "tide" finds exactly one, whose container title is "Low Tide".
            var found = Request(session, c => session.Match(tags.Audio.Album, "tide", c));

            Assert.Equal("Low Tide", Assert.Single(found)[tags.Container.Title].Value);
        }

        [Fact]
        public void ExpiredAccessTokenIsRefreshedAndTheCallSucceeds()
        {
            SignIn();
            var session = CreateSession();
            var expired = iSubscription.AccessToken;
            // The host now refuses this access token, so the search only succeeds if the session
            // gets a new one through the subscription's forced refresh.
            Service.Expire(expired);

            var found = Request(session, c => session.Match(new TagManager().Audio.Album, "market", c));

            Assert.Single(found);
            // The subscription now holds a different access token, which shows the refresh
            // replaced it.
            Assert.NotEqual(expired, iSubscription.AccessToken);
        }

        [Fact]
        public void RefusedRefreshReportsTheSignInAsLost()
        {
            SignIn();
            var session = CreateSession();
            Service.Expire(iSubscription.AccessToken);
            // With the refresh token also revoked, the forced refresh itself fails.
            Service.RevokeRefreshToken(iSubscription.RefreshToken);

            var error = Assert.Throws<AggregateException>(() => Request(session, c => session.Match(new TagManager().Audio.Album, "market", c)));

            // The session reports a RestError, and fetching a token directly with the revoked
            // refresh token fails with the same error type.
            Assert.IsType<RestError>(error.GetBaseException());
            Assert.IsType<RestError>(Assert.Throws<AggregateException>(() => iHandler.FetchAccessToken(iSubscription.RefreshToken, CancellationToken.None).Wait()).GetBaseException());
        }

        /// <summary>
        /// The device-code flow as the app runs it: pending until the user approves the code, then the
        /// token opens the endpoint.
        /// </summary>
        private void SignIn()
        {
            // Before the code is approved, a single poll reports PollAgain. After approval,
            // LifPoller keeps polling until it gets tokens, which are then copied into the
            // subscription.
            var flow = iHandler.BeginLimitedInputFlow(CancellationToken.None).Result;
            Assert.Equal(OAuth.EPollingInstruction.PollAgain, iHandler.PollForToken(flow.DeviceCode, CancellationToken.None).Result.Item1);
            Service.ApproveDevice(flow.UserAuthCode);
            using (var poller = new LifPoller(iHandler, 50))
            {
                var poll = poller.Poll(flow.DeviceCode);
                Assert.True(poll.Wait(kTimeoutMs));
                iSubscription.AccessToken = poll.Result.AccessToken;
                iSubscription.RefreshToken = poll.Result.RefreshToken;
            }

            // A fresh Guid for each sign-in is passed in the session options. The RestApi uses
            // their base address, which points at the host.
            var options = new TidalSessionOptions(ETidalApi.Production, Guid.NewGuid().ToString(), "token1");
            var restApi = new RestApi(options.BaseUri, new Log(), "TIDAL", new HttpClient());
            // Any locale maps to the fixed English Text. Create reports through callbacks, which
            // are bridged to a TaskCompletionSource so the test can wait on it.
            var factory = new TidalMediaEndpointFactory(new TidalOAuthAuthenticator(restApi, iSubscription), new TagManager(), iThread,
                aLocale => Text, new Log(), restApi, options);
            var created = new TaskCompletionSource<IStreamingServiceMediaEndpoint>();
            factory.Create(CancellationToken.None, e => created.SetResult(e), e => created.SetException(e));
            Assert.True(created.Task.Wait(kTimeoutMs));
            iEndpoint = created.Task.Result;
        }

        private IMediaEndpointSession CreateSession()
        {
            var created = new TaskCompletionSource<IMediaEndpointSession>();
            // CreateSession reports the new session through a callback, bridged to a task in the
            // same way as endpoint creation.
            iEndpoint.CreateSession("test", s => created.SetResult(s), "en");
            Assert.True(created.Task.Wait(kTimeoutMs));
            return created.Task.Result;
        }

        /// <summary>
        /// Makes one request of the session on the watchable thread and reads all of its snapshot;
        /// an error the session reports is thrown.
        /// </summary>
        private IMediaDatum[] Request(IMediaEndpointSession aSession, Action<Action> aRequest)
        {
            // The error hook is set before the request starts, and both run on the watchable
            // thread. TrySet means the first outcome wins and any later callback is ignored.
            var done = new TaskCompletionSource<IWatchableSnapshot<IMediaDatum>>();
            iThread.Execute(() =>
            {
                aSession.Error = e => done.TrySetException(e);
                aRequest(() => done.TrySetResult(aSession.Snapshot));
            });
            Assert.True(done.Task.Wait(kTimeoutMs));
            var snapshot = done.Task.Result;
            var items = new TaskCompletionSource<IMediaDatum[]>();
            // Reads the whole snapshot, from 0 to Total, in one call on the watchable thread.
            iThread.Execute(() => snapshot.Read(0, snapshot.Total, CancellationToken.None, f => items.TrySetResult(f.Data.ToArray())));
            Assert.True(items.Task.Wait(kTimeoutMs));
            return items.Task.Result;
        }

        /// <summary>
        /// Fixed English captions that the endpoint factory gets for any locale.
        /// </summary>
        private static readonly ILocalisation Text = new Localisation("Artists", "Albums", "Playlists", "Tracks",
            "My artists", "My albums", "My playlists", "My tracks", "Your playlists", "New albums", "New playlists", "New tracks",
            "Recommended albums", "Recommended playlists", "Recommended tracks", "Local albums", "Local playlists", "Local tracks",
            "Top albums", "Top tracks", "Exclusive playlists", "What's new", "Rising", "Genres", "My TIDAL");

        /// <summary>
        /// The OAuth credentials as the device would hold them: the access token, refreshed with the
        /// refresh token through the login handler when a refresh is forced.
        /// </summary>
        private sealed class TokenSubscription : IOAuthCredentialsSubscription
        {
            private readonly TidalOAuthHandler iHandler;

            public TokenSubscription(TidalOAuthHandler aHandler)
            {
                iHandler = aHandler;
            }

            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public ECredentialsType Type => ECredentialsType.eOAuth;
            public IWatchable<ICredentials> Credentials => null;

            /// <summary>
            /// Returns the stored access token unless a refresh is forced. A forced refresh fetches
            /// a new access token with the refresh token, keeps the refresh token as it was, and
            /// lets any failure propagate to the caller.
            /// </summary>
            public async Task<string> GetAccessToken(CancellationToken aCancellationToken, bool aForceRefresh = false)
            {
                if (aForceRefresh)
                {
                    AccessToken = (await iHandler.FetchAccessToken(RefreshToken, aCancellationToken)).AccessToken;
                }
                return AccessToken;
            }

            /// <summary>
            /// Setting a long-lived token and clearing both do nothing, and the subscription offers
            /// no Credentials watchable.
            /// </summary>
            public Task SetLongLivedToken(string aTokenId, string aRefreshToken) => Task.CompletedTask;
            public Task Clear() => Task.CompletedTask;
            public void Dispose() { }
        }
    }
}
