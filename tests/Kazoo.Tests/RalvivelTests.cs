/*
 * Tests the Ralvivel client and media endpoint against a service that WebServicesHost runs in
 * process. Client builds a RalvivelClient over a RestApi with a device description and a signing
 * secret. Settled waits on the client's State until it leaves Unknown and Refreshing. LoggedIn
 * bundles a host, thread, logged-in endpoint, session and listed root for the tests that start
 * signed in. Read turns a session request and its snapshot read into one blocking call.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;
using Ralvivel;
using Ralvivel.MediaEndpoint;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The Ralvivel client and media endpoint (001, 002) against the stand-in service: the login
    /// form, browsing with paging, search, favourites, playlists, and what the service refuses.
    /// </summary>
    public class RalvivelTests
    {
        /// <summary>
        /// The limit for every task wait and for Settled, in milliseconds.
        /// </summary>
        private const int kTimeoutMs = 10000;
        private readonly ITagManager iTags = new TagManager();

        private static RalvivelClient Client(WebServicesHost aHost, string aSecret = "YOUR_PRODUCTION_SECRET")
        {
            var log = new Log();
            var restApi = new RestApi(aHost.UriOf("ralvivel").ToString(), log, "RALVIVEL", new HttpClient());
            var device = new RalvivelDeviceDescription("install-1", "Example Kazoo", "1.0.0", new[] { "en" });
            // aSecret goes to RalvivelRestApi. The refusal test shows that another secret leaves
            // the client at RefreshFailed and unable to log in.
            return new RalvivelClient("deezer", new RalvivelRestApi(restApi, aSecret, device, log), log);
        }

        private static ERalvivelServiceState Settled(IRalvivelClient aClient)
        {
            // FirstAsync skips the passing states Unknown and Refreshing. Timeout throws if no
            // other state arrives in time, and Wait blocks for the state.
            return aClient.State.FirstAsync(x => x != ERalvivelServiceState.Unknown && x != ERalvivelServiceState.Refreshing)
                .Timeout(TimeSpan.FromMilliseconds(kTimeoutMs)).Wait();
        }

        /// <summary>
        /// A logged in endpoint on a new stand-in, with a session that has listed the root.
        /// </summary>
        private sealed class LoggedIn : IDisposable
        {
            public readonly WebServicesHost Host = WebServicesHost.Start();
            public readonly TestWatchableThread Thread = new TestWatchableThread();
            public readonly RalvivelMediaEndpoint Endpoint;
            public readonly IMediaEndpointSession Session;
            public readonly IMediaDatum[] Root;

            public LoggedIn()
            {
                var client = Client(Host);
                Assert.True(Wait(client.Login("listener", "secret")));
                Endpoint = new RalvivelMediaEndpoint(new Log(), "deezer.com", "Deezer", Thread, client, ERalvivelEndpointOptions.None);
                Session = RalvivelTests.Session(Endpoint);
                // A new TagManager is used because a nested class cannot reach the outer
                // instance's iTags.
                Root = Read(Session, cb => Session.List(new TagManager().Browse.Featured, cb));
            }

            public void Dispose()
            {
                // Disposed in reverse order of creation: the endpoint, then its thread, then the
                // host.
                Endpoint.Dispose();
                Thread.Dispose();
                Host.Dispose();
            }
        }

        private static T Wait<T>(Task<T> aTask)
        {
            Assert.True(aTask.Wait(kTimeoutMs), "timed out");
            return aTask.Result;
        }

        private static IMediaEndpointSession Session(IProxyMediaEndpoint aEndpoint)
        {
            var session = new TaskCompletionSource<IMediaEndpointSession>();
            aEndpoint.CreateSession("test", s => session.SetResult(s));
            return Wait(session.Task);
        }

        /// <summary>
        /// Runs a session request, then reads aCount items (all when 0) from aIndex of its snapshot.
        /// </summary>
        private static IMediaDatum[] Read(IMediaEndpointSession aSession, Action<Action> aRequest, uint aIndex = 0, uint aCount = 0)
        {
            var done = new TaskCompletionSource<bool>();
            var items = new TaskCompletionSource<IMediaDatum[]>();
            // Error fails both tasks, so neither the request wait nor the read wait is left
            // hanging.
            aSession.Error = e => { done.TrySetException(e); items.TrySetException(e); };
            aRequest(() => done.TrySetResult(true));
            Wait(done.Task);
            var snapshot = aSession.Snapshot;
            // a paged read may first give the items at hand, padded with nulls
            snapshot.Read(aIndex, aCount == 0 ? snapshot.Total - aIndex : aCount, CancellationToken.None, f =>
            {
                var data = f.Data.ToArray();
                // Fragments that still contain a null are ignored. The first complete fragment is
                // the result, and TrySetResult drops any later ones.
                if (data.All(x => x != null))
                {
                    items.TrySetResult(data);
                }
            });
            return Wait(items.Task);
        }

        private IMediaDatum Named(IMediaDatum[] aItems, string aTitle)
        {
            // An item matches by its container title, or by its audio title when it has no
            // container title.
            return aItems.Single(x => (x[iTags.Container.Title] ?? x[iTags.Audio.Title])?.Value == aTitle);
        }

        [Fact]
        public void LogsInThroughTheFormAndBrowsesRootIntoTheSecondPageOfAPagedContainer()
        {
            using var host = WebServicesHost.Start();
            using var thread = new TestWatchableThread();
            var client = Client(host);
            // A new client with no login settles at RequiredLogin.
            Assert.Equal(ERalvivelServiceState.RequiredLogin, Settled(client));

            Assert.True(Wait(client.Login("listener", "secret")));
            Assert.Equal(ERalvivelServiceState.LoggedIn, Settled(client));
            Assert.Equal("listener", client.CurrentUsername.FirstAsync().Wait());

            using var endpoint = new RalvivelMediaEndpoint(new Log(), "deezer.com", "Deezer", thread, client, ERalvivelEndpointOptions.None);
            var session = Session(endpoint);
            var root = Read(session, cb => session.List(iTags.Browse.Featured, cb));
            Assert.Equal(new[] { "Top tracks", "Albums", "Radio", "My playlists", "My favourites" }, root.Select(x => x[iTags.Container.Title].Value));

            // Reads items 10 and 11 of Top tracks. Total is then 12, so these two are the end of
            // the second page.
            var secondPage = Read(session, cb => session.Browse(root[0], cb), 10, 2);
            Assert.Equal(12u, session.Snapshot.Total);
            Assert.Equal(new[] { "Tern", "Winter Pier" }, secondPage.Select(x => x[iTags.Audio.Title].Value));
        }

        [Fact]
        public void SearchGivesAContainerForEachKindOfItemFound()
        {
            using var service = new LoggedIn();
            var session = service.Session;

            var results = Read(session, cb => session.Search("light", cb));
            // Search gives one container per kind found: the track results first, then the albums.
            Assert.Equal(new[] { "tracks", "albums" }, results.Select(x => x[iTags.Container.Title].Value));

            var tracks = Read(session, cb => session.Browse(results[0], cb));
            Assert.Equal("Harbour Lights", tracks.Single()[iTags.Audio.Title].Value);
        }

        [Fact]
        public void FavouritingAnItemSwapsItsActionToRemove()
        {
            using var service = new LoggedIn();
            var (endpoint, session, root) = (service.Endpoint, service.Session, service.Root);
            // The first Top tracks item is Dawn, the track later found in the favourites.
            var dawn = Read(session, cb => session.Browse(Named(root, "Top tracks"), cb), 0, 1).Single();
            Assert.True(endpoint.CanFavourite(dawn));
            Assert.False(endpoint.IsFavourited(dawn));

            var toggled = new TaskCompletionSource<bool>();
            endpoint.ToggleFavourited(dawn, true, () => toggled.SetResult(true));
            Wait(toggled.Task);

            Assert.True(endpoint.IsFavourited(dawn));
            // After the toggle, the datum's Favourites tag holds a remove path for the track, so
            // the same datum now offers removal.
            Assert.Contains("/favorite/remove/track/100", dawn[iTags.Browse.Favourites].Value);
            var favourites = Read(session, cb => session.Browse(Named(root, "My favourites"), cb));
            Assert.True(endpoint.IsFavourited(Named(favourites, "Dawn")));
        }

        [Fact]
        public void CreatesAPlaylistThroughItsFormsAndAddsATrackToIt()
        {
            using var service = new LoggedIn();
            var (endpoint, session, root) = (service.Endpoint, service.Session, service.Root);
            var tracks = Read(session, cb => session.Browse(Named(root, "Top tracks"), cb), 0, 2);

            // The new user has no playlists to offer yet.
            Assert.Empty(Wait(endpoint.GetAvailablePlaylists(tracks[0], CancellationToken.None)));
            var name = new MediaMetadata();
            name.Add(iTags.Playlist.Title, "Morning");
            Assert.True(Wait(endpoint.CreatePlaylist(name, new[] { tracks[0] })).Success);

            // The playlist made with the first track is offered for the second track, titled
            // Morning.
            var morning = Wait(endpoint.GetAvailablePlaylists(tracks[1], CancellationToken.None)).Single();
            Assert.Equal("Morning", morning[iTags.Container.Title].Value);
            Assert.True(Wait(endpoint.AddItemsToPlaylist(morning, new[] { tracks[1] })).Success);

            var playlist = Read(session, cb => session.Browse(Named(root, "My playlists"), cb)).Single();
            // The Tracks tag counts both the track given at creation and the one added.
            Assert.Equal("2", playlist[iTags.Playlist.Tracks].Value);
            var items = Read(session, cb => session.Browse(playlist, cb));
            Assert.Equal(new[] { "Dawn", "Harbour Lights" }, items.Select(x => x[iTags.Audio.Title].Value));
        }

        [Fact]
        public void ABadSignaturePasswordOrTokenIsRefused()
        {
            using var host = WebServicesHost.Start();

            var client = Client(host);
            Assert.False(Wait(client.Login("listener", "wrong")));
            // A wrong password returns false from Login and settles the client at InvalidDetails.
            Assert.Equal(ERalvivelServiceState.InvalidDetails, Settled(client));

            var unsigned = Client(host, "NOT_THE_SECRET");
            // With another secret the client settles at RefreshFailed before any login, and
            // logging in with the right password still fails.
            Assert.Equal(ERalvivelServiceState.RefreshFailed, Settled(unsigned));
            Assert.False(Wait(unsigned.Login("listener", "secret")));

            Assert.True(Wait(client.Login("listener", "secret")));
            host.Service<WebServices.Ralvivel>().ExpireTokens();
            Assert.ThrowsAny<Exception>(() => Wait(client.GetRootBrowseTree(CancellationToken.None)));
            // After the tokens expire, the call throws and the client goes back to RequiredLogin.
            Assert.Equal(ERalvivelServiceState.RequiredLogin, Settled(client));
        }
    }
}
