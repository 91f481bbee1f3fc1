/*
 * Drives a TuneIn media endpoint and one of its sessions against a local web services host,
 * checking what browse, search, match, favourites and password checks give back. The constructor
 * builds the endpoint through its factory, with an authenticator that returns fixed credentials,
 * then opens a session on the test watchable thread. Each later session call goes through Request,
 * which runs the call on that thread, waits for the completion or Error callback and then reads
 * the whole snapshot. Dispose releases the session on the watchable thread, then the endpoint, the
 * thread and the host, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.TuneIn;
using CyreTro.TuneIn.MediaEndpoint;
using meldaTo;
using Newtonsoft.Json;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The TuneIn client (025) and endpoint (026) against the stand-in TuneIn service, built the way
    /// the streaming service builds them.
    /// </summary>
    public class TuneInTests : IDisposable
    {
        /// <summary>
        /// Bound on every wait here, in milliseconds; a wait that runs out fails its Assert.True
        /// instead of hanging the test.
        /// </summary>
        private const int kTimeoutMs = 10000;
        /// <summary>
        /// The same partner id goes into the credentials JSON and to the first verifier; the second
        /// verifier's different id is expected to be refused.
        /// </summary>
        private const string kPartnerId = "YOUR_TUNEIN_PARTNER_ID";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host, thread and
        /// endpoint.
        /// </summary>
        private readonly WebServicesHost iHost = WebServicesHost.Start();
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly TagManager iTags = new TagManager();
        private readonly IHttpClientFactory iHttp = new HttpClientFactory(new DefaultMessageHandlerFactory(null));
        private readonly TuneInSessionOptions iOptions;
        private readonly TuneInMediaEndpoint iEndpoint;
        private IMediaEndpointSession iSession;

        public TuneInTests()
        {
            iOptions = new TuneInSessionOptions(string.Empty) { BaseUri = iHost.UriOf("tunein").ToString() };
            var api = new RestApi(iOptions.BaseUri, new Log(), "TuneIn", iHttp.CreateClient());
            var factory = new TuneInMediaEndpointFactory(new Authenticator(), iTags, iThread, new Log(), api, iOptions);
            var created = new TaskCompletionSource<IStreamingServiceMediaEndpoint>();
            // Create reports through a success or a failure callback, and the TaskCompletionSource
            // turns either one into a task; a failure makes Wait throw.
            factory.Create(CancellationToken.None, e => created.SetResult(e), e => created.SetException(e));
            Assert.True(created.Task.Wait(kTimeoutMs));
            iEndpoint = (TuneInMediaEndpoint)created.Task.Result;
            iEndpoint.Username = "listener";
            iThread.Execute(() => iEndpoint.CreateSession("test", s => iSession = s, "en"));
            // Asserting in a second Execute lets any callback that CreateSession queued on the
            // thread run first, because the thread runs its queue in order.
            iThread.Execute(() => Assert.NotNull(iSession));
        }

        [Fact]
        public void StationGetsRewrittenStreamLinkAndIsDescribedWithItsSchedule()
        {
            var station = Stations()[0];
            // The first station of the first music category; its stream link is expected to carry
            // the format list.
            Assert.Equal("http://opml.radiotime.com/Tune.ashx?id=s1&formats=mp3,aac,ogg,hls", station[iTags.Audio.Uri].Value);
            Assert.Equal("tunein", station[iTags.Pins.Mode].Value);

            // The description is asserted after the browse, on the same station datum that was
            // browsed.
            var schedule = Request((s, cb) => s.Browse(station, cb));
            Assert.Equal(new[] { "Morning Tide" }, Titles(schedule));
            Assert.Equal("07:00AM UTC", schedule[0][iTags.Audio.Track].Value);
            Assert.Equal("Music from the harbour town.", station[iTags.Audio.Description].Value);
        }

        [Fact]
        public void ShowIsDescribedWithItsTopics()
        {
            // Path is home, its first item, then the second item of that list, which is expected
            // to hold exactly one show.
            var home = Request((s, cb) => s.Browse(null, cb));
            var music = Request((s, cb) => s.Browse(home[0], cb));
            var show = Request((s, cb) => s.Browse(music[1], cb)).Single();
            Assert.Contains(iTags.Radio.Show, show.Type);

            var topics = Request((s, cb) => s.Browse(show, cb));
            Assert.Equal(new[] { "Hill Songs" }, Titles(topics));
            Assert.Equal("Ann Reed", show[iTags.Radio.Host].Value);
            Assert.Equal("http://opml.radiotime.com/Tune.ashx?id=t1&formats=mp3,aac,ogg,hls", topics[0][iTags.Audio.Uri].Value);
        }

        [Fact]
        public void SearchFindsStationsShowsAndStationsPlayingAnArtist()
        {
            Assert.Equal(new[] { "Valley Jazz" }, Titles(Request((s, cb) => s.Search("jazz", cb))));
            Assert.Equal(new[] { "Jazz Hour" }, Titles(Request((s, cb) => s.Match(iTags.Radio.Show, "jazz", cb))));
            Assert.Equal(new[] { "Harbour FM" }, Titles(Request((s, cb) => s.Match(iTags.Audio.Artist, "gulls", cb))));

            // A search cancelled before its reply ends cancelled.
            var client = new TuneInClient(new TuneInSession(new RestApi(iOptions.BaseUri, new Log(), "TuneIn", iHttp.CreateClient()), string.Empty, Credentials()), iOptions);
            var cancelled = client.SearchStations("jazz", new CancellationToken(true));
            // Waits on the task's handle because Task.Wait would throw for a cancelled task.
            Assert.True(((IAsyncResult)cancelled).AsyncWaitHandle.WaitOne(kTimeoutMs));
            Assert.True(cancelled.IsCanceled);
        }

        [Fact]
        public void PresetAddedToAFolderIsListedThereAndRemoved()
        {
            var station = Stations()[1];
            Assert.False(iEndpoint.IsFavourited(station));

            // The favourites manager over its own client signed in with the password, as the endpoint's is.
            var client = new TuneInClient(new TuneInSession(new RestApi(iOptions.BaseUri, new Log(), "TuneIn", iHttp.CreateClient()), string.Empty, Credentials()), iOptions);
            client.Username = "listener";
            client.Password = "secret";
            // The manager is disposed before the folders are read back through the endpoint's
            // session.
            using (var manager = new TuneInFavouritesManager(iThread, client, iTags))
            {
                manager.AddTo("f2", station);
                // The empty Execute returns only after every action queued on the thread so far
                // has run, so IsFavourited is read after that work.
                iThread.Execute(() => { });
                Assert.True(manager.IsFavourited(station));
            }

            var folders = Request((s, cb) => s.List(iTags.Browse.Favourites, cb));
            // The preset added to "f2" is expected under the second folder.
            Assert.Equal(new[] { "Presets", "Evening" }, Titles(folders));
            var evening = Request((s, cb) => s.Browse(folders[1], cb));
            Assert.Equal(new[] { "Valley Jazz" }, Titles(evening));
            // The endpoint sees a favourite that was added through a separate client and manager.
            Assert.True(iEndpoint.IsFavourited(evening[0]));

            // The password is set before CanFavourite and ToggleFavourited are used.
            iEndpoint.Password = "secret";
            Assert.True(iEndpoint.CanFavourite(evening[0]));
            var removed = new ManualResetEventSlim();
            // Passing false removes the favourite; the callback signals that the removal has
            // finished.
            iEndpoint.ToggleFavourited(evening[0], false, removed.Set);
            Assert.True(removed.Wait(kTimeoutMs));
            Assert.False(iEndpoint.IsFavourited(evening[0]));
            Assert.Empty(Request((s, cb) => s.Browse(folders[1], cb)));
        }

        [Fact]
        public void VerifierAndEndpointRefuseAWrongPassword()
        {
            // Static field: setting it points this verifier, and any verifier created later in the
            // process, at the host.
            TuneInSessionOptions.kBaseUri = iOptions.BaseUri;
            using (var verifier = new TuneInCredentialsVerifier(iHttp, kPartnerId, new Log()))
            {
                Assert.False(verifier.Verify("listener", "wrong").Result);
                Assert.True(verifier.Verify("listener", "secret").Result);
            }
            using (var verifier = new TuneInCredentialsVerifier(iHttp, "other partner", new Log()))
            {
                // The right user and password are refused when they come with another partner id.
                Assert.False(verifier.Verify("listener", "secret").Result);
            }
            // Only a password is passed here; the endpoint's Username was set in the constructor.
            Assert.False(iEndpoint.Verify("wrong").Result);
            Assert.True(iEndpoint.Verify("secret").Result);
        }

        private List<IMediaDatum> Stations()
        {
            var home = Request((s, cb) => s.Browse(null, cb));
            var music = Request((s, cb) => s.Browse(home[0], cb));
            return Request((s, cb) => s.Browse(music[0], cb));
        }

        /// <summary>
        /// Runs one session request on the watchable thread and reads the whole snapshot it gives.
        /// </summary>
        private List<IMediaDatum> Request(Action<IMediaEndpointSession, Action> aRequest)
        {
            var done = new ManualResetEventSlim();
            IWatchableSnapshot<IMediaDatum> snapshot = null;
            Exception error = null;
            iThread.Execute(() =>
            {
                iSession.Error = e => { error = e; done.Set(); };
                // Error is reassigned on every request, so only this request's failure is caught;
                // whichever callback fires first sets done.
                aRequest(iSession, () => { snapshot = iSession.Snapshot; done.Set(); });
            });
            Assert.True(done.Wait(kTimeoutMs));
            Assert.Null(error);
            var items = new List<IMediaDatum>();
            // An empty snapshot gives an empty list without a Read call.
            if (snapshot.Total > 0)
            {
                var read = new ManualResetEventSlim();
                // A single Read of the range 0 to Total; the fragment's data is appended before
                // read is set.
                snapshot.Read(0, snapshot.Total, CancellationToken.None, f => { items.AddRange(f.Data); read.Set(); });
                Assert.True(read.Wait(kTimeoutMs));
            }
            return items;
        }

        private string[] Titles(IEnumerable<IMediaDatum> aData)
        {
            return aData.Select(d => d[iTags.Audio.Title].Value).ToArray();
        }

        /// <summary>
        /// The device keeps the partner id in the credential's data, as JSON.
        /// </summary>
        private static TuneInCredentials Credentials()
        {
            // Builds the JSON by concatenation, which works only while the id contains no quote or
            // backslash.
            return JsonConvert.DeserializeObject<TuneInCredentials>("{\"partnerId\": \"" + kPartnerId + "\"}");
        }

        /// <summary>
        /// Login returns the same credentials on every call, and Logout completes at once.
        /// </summary>
        private class Authenticator : IStreamingServiceAuthenticator<TuneInCredentials>
        {
            public Task<TuneInCredentials> Login(CancellationToken aCancellationToken)
            {
                return Task.FromResult(Credentials());
            }

            public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
            {
                return Task.CompletedTask;
            }
        }

        public void Dispose()
        {
            // The session is disposed on the watchable thread and before the endpoint; disposing
            // the thread afterwards rethrows any fault left by a scheduled action.
            iThread.Execute(() => iSession.Dispose());
            iEndpoint.Dispose();
            iThread.Dispose();
            iHost.Dispose();
        }
    }
}
