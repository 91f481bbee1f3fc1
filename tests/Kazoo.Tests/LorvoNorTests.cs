/*
 * Signs in against the LorvoNor service on the local web services host and drives an endpoint
 * session through its categories, channels and favourites. It then checks a refused token and the
 * credentials verifier. Endpoints and sessions are created, used and disposed on the test
 * watchable thread, while the test thread blocks on events with a ten-second limit. Load is the
 * common path: it runs one session request, waits for its completion callback, then reads the
 * session's whole snapshot.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.LorvoNor.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using meldaTo;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// LorvoNor radio (003, 004) against the stand-in service: the endpoint a sign-in makes, its
    /// session's categories, channels and favourites, and the credentials verifier.
    /// </summary>
    public class LorvoNorTests
    {
        /// <summary>
        /// Every wait in these tests gives up after this many milliseconds and fails its assertion.
        /// </summary>
        private const int kTimeoutMs = 10000;
        private readonly TagManager iTags = new TagManager();
        private readonly ILog iLog = new Log();

        [Fact]
        public void EndpointSessionBrowsesCategoriesAndKeepsFavourites()
        {
            using (var host = WebServicesHost.Start())
            using (var thread = new TestWatchableThread())
            {
                // The token comes from the host service's own login, so the endpoint's requests
                // carry a token the service accepts.
                var endpoint = CreateEndpoint(host, thread, host.Service<LorvoNor>().Login("listener", "secret"));
                IMediaEndpointSession session = null;
                thread.Execute(() => endpoint.CreateSession("lorvonor", s => session = s));

                var categories = Load(thread, session, (s, done) => s.List(iTags.Browse.Featured, done));
                Assert.Equal(new[] { "Electronic", "Jazz & Blues" }, Titles(categories));

                // A paying member's channels play their premium streams.
                var channels = Load(thread, session, (s, done) => s.Browse(categories[1], done));
                Assert.Equal(new[] { "Blues Room", "Smooth Jazz" }, Titles(channels));
                Assert.Equal("http://prem.lorvonor.com/bluesroom_hi.aac", channels[0][iTags.Audio.Uri].Value);

                // The endpoint made by the factory doubles as the favourites interface, and this
                // cast relies on that.
                var favourites = (IMediaEndpointFavourites)endpoint;
                Toggle(thread, favourites, channels[1], true);
                // Night Drive is already a favourite, so adding Smooth Jazz gives two titles. The
                // list is fetched fresh through the session after the toggle.
                Assert.Equal(new[] { "Night Drive", "Smooth Jazz" }, Titles(Load(thread, session, (s, done) => s.List(iTags.Browse.Favourites, done))));

                Toggle(thread, favourites, channels[1], false);
                Assert.Equal(new[] { "Night Drive" }, Titles(Load(thread, session, (s, done) => s.List(iTags.Browse.Favourites, done))));

                thread.Execute(() => { session.Dispose(); endpoint.Dispose(); });
            }
        }

        [Fact]
        public void SessionReportsRefusedTokenWhenListingFavourites()
        {
            using (var host = WebServicesHost.Start())
            using (var thread = new TestWatchableThread())
            {
                // Making the endpoint still succeeds with this token, as CreateEndpoint asserts;
                // the refusal shows only once a request is made.
                var endpoint = CreateEndpoint(host, thread, "stale-token");
                var errors = new BlockingCollection<Exception>();
                thread.Execute(() => endpoint.CreateSession("lorvonor", s =>
                {
                    // Error is set before the request so the refusal is reported. The test waits
                    // on errors rather than on the completion callback.
                    s.Error = errors.Add;
                    s.List(iTags.Browse.Favourites, () => { });
                }));

                // TryTake blocks up to the timeout for the first error reported.
                Assert.True(errors.TryTake(out var error, kTimeoutMs));
                Assert.IsType<RestAuthenticationError>(error);
            }
        }

        [Fact]
        public void VerifierAcceptsGoodCredentialsAndRefusesBadOnes()
        {
            using (var host = WebServicesHost.Start())
            using (var verifier = new LorvoNorCredentialsVerifier(new HttpClientFactory(new DefaultMessageHandlerFactory(null)), host.UriOf("lorvonor").ToString(), iLog))
            {
                // The verifier works straight over its own HTTP client, with no watchable thread.
                // It yields whether the service accepted the name and password.
                Assert.True(verifier.Verify("listener", "secret").Result);
                Assert.False(verifier.Verify("listener", "wrong").Result);
            }
        }

        /// <summary>
        /// Made as the streaming service makes it: the device's credentials, a client for the API
        /// and one for the favourites under player/.
        /// </summary>
        private IProxyMediaEndpoint CreateEndpoint(WebServicesHost aHost, TestWatchableThread aThread, string aToken)
        {
            var api = aHost.UriOf("lorvonor").ToString();
            IProxyMediaEndpoint endpoint = null;
            Exception error = null;
            var made = new ManualResetEventSlim();
            aThread.Execute(() =>
            {
                // The authenticator gets its token from DeviceCredentials.Login, which returns
                // aToken unchanged.
                var authenticator = new LorvoNorCredentialsServiceAuthenticator(aThread, new DeviceCredentials(aThread, aToken), "listener");
                // The localisation factory ignores the locale it is given and returns a new
                // Localisation every time.
                var factory = new LorvoNorMediaEndpointFactory(authenticator, iTags, aThread, aLocale => new Localisation(), iLog,
                    new RestApi(api, iLog, "LorvoNor", new HttpClient()), new RestApi(api + "player/", iLog, "LorvoNor", new HttpClient()), api + "arts/");
                // Create reports through one of its two callbacks, and both set made. Any error is
                // then asserted null on the test thread.
                factory.Create(CancellationToken.None, e => { endpoint = e; made.Set(); }, e => { error = e; made.Set(); });
            });
            Assert.True(made.Wait(kTimeoutMs));
            Assert.Null(error);
            return endpoint;
        }

        /// <summary>
        /// Runs aRequest on the thread and waits for its completion callback. It then reads from
        /// index 0 for the snapshot's Total and returns the first fragment delivered, which covers
        /// the whole snapshot.
        /// </summary>
        private static List<IMediaDatum> Load(TestWatchableThread aThread, IMediaEndpointSession aSession, Action<IMediaEndpointSession, Action> aRequest)
        {
            var loaded = new ManualResetEventSlim();
            aThread.Execute(() => aRequest(aSession, loaded.Set));
            Assert.True(loaded.Wait(kTimeoutMs));

            var pages = new BlockingCollection<IEnumerable<IMediaDatum>>();
            aThread.Execute(() =>
            {
                // The snapshot is taken only after the request completed, so it is the result of
                // that request.
                var snapshot = aSession.Snapshot;
                snapshot.Read(0, snapshot.Total, CancellationToken.None, aFragment => pages.Add(aFragment.Data));
            });
            Assert.True(pages.TryTake(out var data, kTimeoutMs));
            return data.ToList();
        }

        private static void Toggle(TestWatchableThread aThread, IMediaEndpointFavourites aFavourites, IMediaDatum aChannel, bool aState)
        {
            var done = new ManualResetEventSlim();
            aThread.Execute(() => aFavourites.ToggleFavourited(aChannel, aState, done.Set));
            Assert.True(done.Wait(kTimeoutMs));
        }

        /// <summary>
        /// Keeps the order the session gave, so assertions compare titles in the service's order.
        /// </summary>
        private string[] Titles(IEnumerable<IMediaDatum> aData)
        {
            return aData.Select(d => d[iTags.Container.Title].Value).ToArray();
        }

        /// <summary>
        /// The device's credentials service for a signed-in paying member; its login hands out the
        /// session token given.
        /// </summary>
        private sealed class DeviceCredentials : ICredentialsServiceSubscription, IPasswordCredentials
        {
            private readonly string iToken;

            public DeviceCredentials(IWatchableThread aThread, string aToken)
            {
                iToken = aToken;
                // The watchable holds this object itself, so its credentials are the properties
                // below.
                Credentials = new Watchable<ICredentials>(aThread, "credentials", this);
            }

            public IWatchable<ICredentials> Credentials { get; }
            public ECredentialsType Type => ECredentialsType.eUsernamePassword;
            public bool Active => true;
            public bool Enabled => true;
            public bool Available => true;
            public string Username => "listener";
            public bool Password => true;
            public string Status => string.Empty;
            /// <summary>
            /// Data carries the membership as JSON, and "active" marks the paying member the
            /// channel test relies on.
            /// </summary>
            public string Data => "{\"membership\":\"active\"}";

            /// <summary>
            /// Login and ReLogin hand out the same token every time, so a refused token stays
            /// refused.
            /// </summary>
            public Task<string> Login() => Task.FromResult(iToken);
            public Task<string> ReLogin() => Login();
            public Task Set(string aUsername, string aPassword) => Task.CompletedTask;
            public Task SetEnabled(bool aEnabled) => Task.CompletedTask;
            public Task Clear() => Task.CompletedTask;
            public void Dispose()
            {
            }
        }
    }
}
