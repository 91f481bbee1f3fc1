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
            TidalSessionOptions.kDefaultBaseUri = TidalSessionOptions.kDefaultAuthBaseUri = iHost.UriOf("tidal").ToString();
            iHandler = new TidalOAuthHandler(new RestApi(TidalSessionOptions.kDefaultAuthBaseUri, new Log(), "TIDAL", new HttpClient()),
                new TidalOAuthHandler.Options("YOUR_TIDAL_CLIENT_ID", "", "r_usr+w_usr", "https://www.vendor.example/signin-oidc"));
            iSubscription = new TokenSubscription(iHandler);
        }

        public void Dispose()
        {
            iEndpoint?.Dispose();
            iThread.Dispose();
            iHost.Dispose();
        }

        private Tidal Service => iHost.Service<Tidal>();

        [Fact]
        public void DeviceCodeLoginReachesTokenAndSession()
        {
            SignIn();

            Assert.Equal("listener@example.com", iHandler.GetUsernameForToken(iSubscription.AccessToken, CancellationToken.None).Result);
            Assert.Equal("TIDAL", iEndpoint.Name);
        }

        [Fact]
        public void BrowserLoginCodeIsRedeemedWithItsVerifier()
        {
            var loginUrl = new Uri(iHandler.GetLoginUrl());
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                // The browser's part: the login page of the stand-in signs the account in and redirects.
                var redirect = browser.GetAsync(iHost.UriOf("tidal") + "authorize" + loginUrl.Query).Result.Headers.Location;

                Assert.True(iHandler.TryParseRedirectUrl(redirect, out var code));
                var token = iHandler.GetInitialToken(code, CancellationToken.None).Result;
                Assert.Equal("listener@example.com", iHandler.GetUsernameForToken(token.AccessToken, CancellationToken.None).Result);
            }
        }

        [Fact]
        public void BrowseFeaturedThenAnAlbumsTracks()
        {
            SignIn();
            var session = CreateSession();
            var tags = new TagManager();

            var featured = Request(session, c => session.List(tags.Browse.Featured, c));
            var newAlbums = featured.Single(d => d[tags.Container.Title].Value == "New albums");
            var albums = Request(session, c => session.Browse(newAlbums, c));
            Assert.Equal(new[] { "Night Market", "Low Tide" }, albums.Select(a => a[tags.Container.Title].Value));

            var tracks = Request(session, c => session.Browse(albums[1], c));
            Assert.Equal(new[] { "Moorings", "Shingle" }, tracks.Select(t => t[tags.Audio.Title].Value));
        }

        [Fact]
        public void SearchFindsAlbumsByTitle()
        {
            SignIn();
            var session = CreateSession();
            var tags = new TagManager();

            var found = Request(session, c => session.Match(tags.Audio.Album, "tide", c));

            Assert.Equal("Low Tide", Assert.Single(found)[tags.Container.Title].Value);
        }

        [Fact]
        public void FavouriteIsAddedAndRemoved()
        {
            SignIn();
            var session = CreateSession();
            var tags = new TagManager();
            var favourites = (IMediaEndpointFavourites)iEndpoint;
            var album = Request(session, c => session.Match(tags.Audio.Album, "tide", c)).Single();
            Assert.True(favourites.CanFavourite(album));

            Toggle(favourites, album, true);
            Assert.True(SpinWait.SpinUntil(() => favourites.IsFavourited(album), kTimeoutMs));
            var mine = Request(session, c => session.List(tags.Browse.Favourites, c));
            var myAlbums = Request(session, c => session.Browse(mine.Single(d => d[tags.Container.Title].Value == "My albums"), c));
            Assert.Equal("Low Tide", Assert.Single(myAlbums)[tags.Container.Title].Value);

            Toggle(favourites, album, false);
            Assert.True(SpinWait.SpinUntil(() => !favourites.IsFavourited(album), kTimeoutMs));
        }

        [Fact]
        public void ExpiredAccessTokenIsRefreshedAndTheCallSucceeds()
        {
            SignIn();
            var session = CreateSession();
            var expired = iSubscription.AccessToken;
            Service.Expire(expired);

            var found = Request(session, c => session.Match(new TagManager().Audio.Album, "market", c));

            Assert.Single(found);
            Assert.NotEqual(expired, iSubscription.AccessToken);
        }

        [Fact]
        public void RefusedRefreshReportsTheSignInAsLost()
        {
            SignIn();
            var session = CreateSession();
            Service.Expire(iSubscription.AccessToken);
            Service.RevokeRefreshToken(iSubscription.RefreshToken);

            var error = Assert.Throws<AggregateException>(() => Request(session, c => session.Match(new TagManager().Audio.Album, "market", c)));

            Assert.IsType<RestError>(error.GetBaseException());
            Assert.IsType<RestError>(Assert.Throws<AggregateException>(() => iHandler.FetchAccessToken(iSubscription.RefreshToken, CancellationToken.None).Wait()).GetBaseException());
        }

        /// <summary>
        /// The device-code flow as the app runs it: pending until the user approves the code, then the
        /// token opens the endpoint.
        /// </summary>
        private void SignIn()
        {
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

            var options = new TidalSessionOptions(ETidalApi.Production, Guid.NewGuid().ToString(), "token1");
            var restApi = new RestApi(options.BaseUri, new Log(), "TIDAL", new HttpClient());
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
            var done = new TaskCompletionSource<IWatchableSnapshot<IMediaDatum>>();
            iThread.Execute(() =>
            {
                aSession.Error = e => done.TrySetException(e);
                aRequest(() => done.TrySetResult(aSession.Snapshot));
            });
            Assert.True(done.Task.Wait(kTimeoutMs));
            var snapshot = done.Task.Result;
            var items = new TaskCompletionSource<IMediaDatum[]>();
            iThread.Execute(() => snapshot.Read(0, snapshot.Total, CancellationToken.None, f => items.TrySetResult(f.Data.ToArray())));
            Assert.True(items.Task.Wait(kTimeoutMs));
            return items.Task.Result;
        }

        private void Toggle(IMediaEndpointFavourites aFavourites, IMediaDatum aDatum, bool aState)
        {
            var toggled = new ManualResetEventSlim();
            aFavourites.ToggleFavourited(aDatum, aState, toggled.Set);
            Assert.True(toggled.Wait(kTimeoutMs));
        }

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

            public async Task<string> GetAccessToken(CancellationToken aCancellationToken, bool aForceRefresh = false)
            {
                if (aForceRefresh)
                {
                    AccessToken = (await iHandler.FetchAccessToken(RefreshToken, aCancellationToken)).AccessToken;
                }
                return AccessToken;
            }

            public Task SetLongLivedToken(string aTokenId, string aRefreshToken) => Task.CompletedTask;
            public Task Clear() => Task.CompletedTask;
            public void Dispose() { }
        }
    }
}
