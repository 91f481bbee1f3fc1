/*
 * Tests the Qobuz client, session and media endpoint against a web service that WebServicesHost
 * runs in process, with a TestWatchableThread for the endpoint's work. DeviceCredentials logs in
 * over HTTP as user listener, and Parts wraps it in a QobuzCredentialsServiceAuthenticator. The
 * tests then build either the endpoint, through its factory, or a QobuzSession directly. Callback
 * APIs are turned into tasks with TaskCompletionSource and waited with a ten-second limit.
 * Browsing goes through Read, which runs each call on the watchable thread and reads the whole
 * resulting snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Qobuz;
using CyreTro.Qobuz.MediaEndpoint;
using meldaTo;
using Newtonsoft.Json.Linq;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The Qobuz client and media endpoint against the Qobuz stand-in, signed in as its user
    /// "listener" through a device credentials service that logs in as the player would.
    /// </summary>
    public class QobuzTests : IDisposable
    {
        /// <summary>
        /// Sent as app_id by the login in DeviceCredentials and passed to the session options and
        /// the verifier, so every request names the same application.
        /// </summary>
        private const string kAppId = "QOBUZ_APP_ID";
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Shared by all tests. The container titles that Titled looks up, such as New releases,
        /// Most streamed and Favourites, are among the Labels strings.
        /// </summary>
        private static readonly ITagManager Tags = new TagManager();
        private static readonly ILocalisation Labels = new Localisation("Artists", "Albums", "Playlists", "Tracks",
            "Favourites", "My artists", "My albums", "My playlists", "My tracks", "Purchased", "Purchased albums", "Purchased tracks", "My playlists",
            "Discover", "Genres", "New releases", "Qobuz playlists", "Most streamed", "Best sellers", "Qobuz picks", "Press awards",
            "My Qobuz", "Trending", "Top albums");

        /// <summary>
        /// A new host and thread for each test instance; Dispose stops the thread before the host.
        /// </summary>
        private readonly WebServicesHost iHost = WebServicesHost.Start();
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly CyreTro.Os.App.HttpClients.IHttpClientFactory iHttp = new HttpClientFactory(new DefaultMessageHandlerFactory(null));

        public void Dispose()
        {
            iThread.Dispose();
            iHost.Dispose();
        }

        /// <summary>
        /// The service URI as a string. DeviceCredentials appends "user/login?..." to it directly.
        /// </summary>
        private string BaseUri => iHost.UriOf("qobuz").ToString();

        private static T Wait<T>(Task<T> aTask)
        {
            // A timeout fails the assertion instead of hanging the test. A faulted task makes Wait
            // throw AggregateException, which fails the test with the cause.
            Assert.True(aTask.Wait(kTimeout), "timed out");
            return aTask.Result;
        }

        private DeviceCredentials Device(string aPassword = "secret")
        {
            // The password defaults to the one the verifier test shows is accepted for listener.
            // Device("wrong") makes every login fail.
            return new DeviceCredentials(iThread, iHttp.CreateClient(), BaseUri, "listener", aPassword);
        }

        private (QobuzSessionOptions, RestApi, IStreamingServiceAuthenticator<QobuzCredentials>) Parts(DeviceCredentials aDevice)
        {
            var options = new QobuzSessionOptions(kAppId) { BaseUri = BaseUri };
            var restApi = new RestApi(options.BaseUri, new Log(), "Qobuz", iHttp.CreateClient());
            IStreamingServiceAuthenticator<QobuzCredentials> authenticator = null;
            // The authenticator is made on the watchable thread. The tuple returned below relies
            // on Execute having run this lambda before it returns.
            iThread.Execute(() => authenticator = new QobuzCredentialsServiceAuthenticator(iThread, restApi, aDevice));
            return (options, restApi, authenticator);
        }

        private QobuzMediaEndpoint Endpoint()
        {
            var (options, restApi, authenticator) = Parts(Device());
            var factory = new QobuzMediaEndpointFactory(authenticator, Tags, iThread, l => Labels, new Log(), restApi, options);
            // RunContinuationsAsynchronously keeps continuations of the waiting test from running
            // inline on the thread that completes the task.
            var created = new TaskCompletionSource<IStreamingServiceMediaEndpoint>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Create reports through exactly one of two callbacks. A failure becomes the task's
            // exception, so Wait fails the test with it.
            factory.Create(CancellationToken.None, e => created.SetResult(e), e => created.SetException(e));
            return (QobuzMediaEndpoint)Wait(created.Task);
        }

        private IMediaEndpointSession Session(IProxyMediaEndpoint aEndpoint)
        {
            var session = new TaskCompletionSource<IMediaEndpointSession>(TaskCreationOptions.RunContinuationsAsynchronously);
            aEndpoint.CreateSession("qobuz", s => session.SetResult(s), "en");
            return Wait(session.Task);
        }

        /// <summary>
        /// Runs one List, Browse or Match call on the watchable thread and reads the whole snapshot.
        /// </summary>
        private List<IMediaDatum> Read(IMediaEndpointSession aSession, Action<Action> aCall)
        {
            var read = new TaskCompletionSource<List<IMediaDatum>>(TaskCreationOptions.RunContinuationsAsynchronously);
            iThread.Execute(() =>
            {
                // Error is set before the call, so a failure during listing completes the task
                // instead of leaving it waiting. TrySet lets whichever outcome comes first win.
                aSession.Error = e => read.TrySetException(e);
                aCall(() =>
                {
                    var snapshot = aSession.Snapshot;
                    // An empty snapshot completes with an empty list without reading.
                    if (snapshot.Total == 0)
                    {
                        read.TrySetResult(new List<IMediaDatum>());
                        return;
                    }
                    // Reads from index 0 all Total items, and the first fragment delivered becomes
                    // the result.
                    snapshot.Read(0, snapshot.Total, CancellationToken.None, f => read.TrySetResult(f.Data.ToList()));
                });
            });
            return Wait(read.Task);
        }

        private static IMediaDatum Titled(IEnumerable<IMediaDatum> aData, ITag aTag, string aTitle)
        {
            // Single throws when no item, or more than one, carries the title. Items without the
            // tag are skipped by ?.Value.
            return aData.Single(d => d[aTag]?.Value == aTitle);
        }

        private static IEnumerable<string> Titles(IEnumerable<IMediaDatum> aData, ITag aTag)
        {
            // Every item must carry aTag, since a missing tag makes .Value throw.
            return aData.Select(d => d[aTag].Value);
        }

        private List<IMediaDatum> AlbumTracks(IMediaEndpointSession aSession, string aAlbumTitle)
        {
            // Tracks are reached by the path Featured, then the New releases container, then the
            // album by title, and each level is read fully before the next.
            var featured = Read(aSession, c => aSession.List(Tags.Browse.Featured, c));
            var newReleases = Read(aSession, c => aSession.Browse(Titled(featured, Tags.Container.Title, "New releases"), c));
            return Read(aSession, c => aSession.Browse(Titled(newReleases, Tags.Container.Title, aAlbumTitle), c));
        }

        [Fact]
        public void SearchingForAlbumsMatchesTheirTitles()
        {
            using (var endpoint = Endpoint())
            {
                Assert.True(endpoint.SupportsSearch());
                var session = Session(endpoint);
                // Match on the album tag with "harbour" must find exactly one album, Harbour
                // Lights.
                var albums = Read(session, c => session.Match(Tags.Audio.Album, "harbour", c));
                Assert.Equal(new[] { "Harbour Lights" }, Titles(albums, Tags.Container.Title));
                // The session is disposed on the watchable thread, where its calls were made.
                iThread.Execute(() => session.Dispose());
            }
        }

        [Fact]
        public void AnAlbumMadeAFavouriteIsListedInMyQobuzFavourites()
        {
            using (var endpoint = Endpoint())
            {
                var session = Session(endpoint);
                var featured = Read(session, c => session.List(Tags.Browse.Featured, c));
                var mostStreamed = Read(session, c => session.Browse(Titled(featured, Tags.Container.Title, "Most streamed"), c));
                var album = Titled(mostStreamed, Tags.Container.Title, "Blue Hours");
                Assert.True(endpoint.CanFavourite(album));

                var toggled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // Passing true asks for the album to become a favourite, and the callback
                // completes the wait once the endpoint has done it.
                endpoint.ToggleFavourited(album, true, () => toggled.SetResult(true));
                Wait(toggled.Task);

                // The favourite is then looked up by the path My Qobuz, then Favourites, then
                // Albums.
                var myQobuz = Read(session, c => session.List(Tags.Browse.UserContent, c));
                var favourites = Read(session, c => session.Browse(Titled(myQobuz, Tags.Container.Title, "Favourites"), c));
                var albums = Read(session, c => session.Browse(Titled(favourites, Tags.Container.Title, "Albums"), c));
                Assert.Equal(new[] { "Blue Hours" }, Titles(albums, Tags.Container.Title));
                iThread.Execute(() => session.Dispose());
            }
        }

        [Fact]
        public void APlaylistIsCreatedGivenATrackAndDeleted()
        {
            using (var endpoint = Endpoint())
            {
                var session = Session(endpoint);
                var track = AlbumTracks(session, "Lantern Songs")[0];

                var info = new MediaDatum("new");
                info.Add(Tags.Playlist.Title, "Road Trip");
                // CreatePlaylist reports Success and returns the new playlist as Response, which
                // is the target for AddItemsToPlaylist.
                var created = Wait(endpoint.CreatePlaylist(info));
                Assert.True(created.Success);
                Assert.True(Wait(endpoint.AddItemsToPlaylist(created.Response, new[] { track })).Success);

                // With one playlist created, the available playlists for the track hold exactly
                // this one, titled Road Trip.
                var playlist = Assert.Single(Wait(endpoint.GetAvailablePlaylists(track, CancellationToken.None)));
                Assert.Equal("Road Trip", playlist[Tags.Playlist.Title].Value);
                var tracks = Read(session, c => session.Browse(playlist, c));
                Assert.Equal(new[] { "First Light" }, Titles(tracks, Tags.Audio.Title));

                Assert.True(Wait(endpoint.DeletePlaylist(playlist)));
                // After the delete, the track has no playlist to be added to.
                Assert.Empty(Wait(endpoint.GetAvailablePlaylists(track, CancellationToken.None)));
                iThread.Execute(() => session.Dispose());
            }
        }

        [Fact]
        public void ATokenTheServiceExpiredIsReplacedByOneNewLoginAndTheCallSucceeds()
        {
            var device = Device();
            var (options, restApi, authenticator) = Parts(device);
            // One login through the authenticator, so Logins becomes 1 before the session exists.
            var credentials = Wait(authenticator.Login(CancellationToken.None));
            using (var session = new QobuzSession(restApi, options.ApplicationToken, credentials, authenticator))
            {
                var albums = new CyreTro.Qobuz.Client.QobuzClientFactory(session).AlbumClient;
                // Expiring the user's tokens makes the next call be refused with the token the
                // session holds.
                iHost.Service<Qobuz>().ExpireTokens("listener");

                var featured = Wait(albums.GetFeaturedAlbums("best-sellers", CancellationToken.None));
                Assert.Equal(1u, featured.Total);
                // Logins staying at 1 and ReLogins at 1 show the refused call was recovered by one
                // ReLogin, not a new Login.
                Assert.Equal(1, device.Logins);
                Assert.Equal(1, device.ReLogins);
            }
        }

        [Fact]
        public void AFailedReLoginIsNotReusedByTheNextCall()
        {
            var device = Device();
            var (options, restApi, authenticator) = Parts(device);
            var credentials = Wait(authenticator.Login(CancellationToken.None));
            using (var session = new QobuzSession(restApi, options.ApplicationToken, credentials, authenticator))
            {
                var albums = new CyreTro.Qobuz.Client.QobuzClientFactory(session).AlbumClient;
                iHost.Service<Qobuz>().ExpireTokens("listener");
                device.FailReLogin = true;
                // With FailReLogin set, the re-login task faults, so the call fails and Wait
                // throws AggregateException.
                Assert.Throws<AggregateException>(() => albums.GetFeaturedAlbums("best-sellers", CancellationToken.None).Wait(kTimeout));

                device.FailReLogin = false;
                Assert.Equal(1u, Wait(albums.GetFeaturedAlbums("best-sellers", CancellationToken.None)).Total);
                // ReLogins reaching 2 shows the second call started its own re-login instead of
                // reusing the failed one.
                Assert.Equal(2, device.ReLogins);
            }
        }

        [Fact]
        public void TheVerifierAcceptsTheRightPasswordOnly()
        {
            using (var verifier = new QobuzCredentialsVerifier(iHttp, kAppId, new Log(), BaseUri))
            {
                Assert.False(Wait(verifier.Verify("listener", "wrong")));
                Assert.True(Wait(verifier.Verify("listener", "secret")));
            }
        }

        [Fact]
        public void WrongCredentialsMakeTheEndpointFactoryFail()
        {
            var (options, restApi, authenticator) = Parts(Device("wrong"));
            var factory = new QobuzMediaEndpointFactory(authenticator, Tags, iThread, l => Labels, new Log(), restApi, options);
            var failed = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The success callback sets null, so a factory that wrongly succeeds fails IsType
            // instead of hanging.
            factory.Create(CancellationToken.None, e => failed.SetResult(null), e => failed.SetResult(e));
            // Token's EnsureSuccessStatusCode throws HttpRequestException when the service refuses
            // the login, and the factory reports that exception.
            Assert.IsType<HttpRequestException>(Wait(failed.Task));
        }

        /// <summary>
        /// Stands for the player's credentials service: it holds the user's name and password and
        /// logs in to the service for the app, counting its logins.
        /// </summary>
        private sealed class DeviceCredentials : ICredentialsServiceSubscription
        {
            private readonly HttpClient iClient;
            private readonly string iUri;

            public DeviceCredentials(IWatchableThread aThread, HttpClient aClient, string aBaseUri, string aUsername, string aPassword)
            {
                iClient = aClient;
                // The login URI is built once with the password passed through Hash.Create. Login
                // and ReLogin both request this same URI.
                iUri = aBaseUri + "user/login?app_id=" + kAppId + "&username=" + aUsername + "&password=" + Hash.Create(aPassword);
                Credentials = new Watchable<ICredentials>(aThread, "credentials", new CyreTro.Os.Credentials(true, aUsername, true, true, "Ok", kAppId));
            }

            /// <summary>
            /// Public counters the tests assert on. They use Interlocked increments because logins
            /// can start on threads other than the test's.
            /// </summary>
            public int Logins;
            public int ReLogins;
            /// <summary>
            /// Set by a test to make ReLogin fail.
            /// </summary>
            public bool FailReLogin;

            public ECredentialsType Type => ECredentialsType.eUsernamePassword;
            public IWatchable<ICredentials> Credentials { get; }

            public Task<string> Login()
            {
                Interlocked.Increment(ref Logins);
                return Token();
            }

            public Task<string> ReLogin()
            {
                Interlocked.Increment(ref ReLogins);
                // With FailReLogin set, the result is a task already faulted with
                // HttpRequestException and no request is sent; otherwise the result is the same
                // request as Login.
                return FailReLogin ? Task.FromException<string>(new HttpRequestException("offline")) : Token();
            }

            private async Task<string> Token()
            {
                var response = await iClient.GetAsync(iUri);
                response.EnsureSuccessStatusCode();
                // The token is the user_auth_token field of the JSON reply. A non-success status
                // throws before parsing.
                return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["user_auth_token"];
            }

            /// <summary>
            /// Set, SetEnabled and Clear are not needed by these tests, so they throw
            /// NotSupportedException.
            /// </summary>
            public Task Set(string aUsername, string aPassword) => throw new NotSupportedException();
            public Task SetEnabled(bool aEnabled) => throw new NotSupportedException();
            public Task Clear() => throw new NotSupportedException();
            public void Dispose() { }
        }
    }
}
