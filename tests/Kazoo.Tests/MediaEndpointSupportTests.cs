/*
 * Exercises the shared media endpoint support. RestApi's URL building, JSON reading, error typing
 * and timeout are tested against a real HTTP listener on the loopback address. It also covers
 * BrowseTreeSupport ids, paging through a watchable snapshot, the recoverable session, and an
 * authenticator whose service calls end cancelled. Waits on tasks use the task's wait handle, so
 * faults are inspected rather than thrown. FailingEndpoint, LoopbackServer and
 * CancelledCredentials supply the behaviour each test controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The media endpoint framework (017): RestApi against a loopback server, BrowseTreeSupport
    /// ids, snapshots read in pages, and the recoverable session over an endpoint.
    /// </summary>
    public class MediaEndpointSupportTests
    {
        /// <summary>
        /// This is the limit for every wait here. It is also how long the server holds a slow
        /// request that nothing releases.
        /// </summary>
        private const int kTimeoutMs = 10000;

        /// <summary>
        /// The server serialises this shape and the client deserialises it, filled with the request
        /// path and its q value.
        /// </summary>
        public class Reply
        {
            public string Path { get; set; }
            public string Q { get; set; }
        }

        [Fact]
        public void RestApiDeserialisesJsonReplyFromBuiltUrl()
        {
            using (var server = new LoopbackServer())
            using (var api = server.CreateApi(new HttpClient()))
            {
                // {id} is replaced by the segment 7, and q is added to the query. "a b" must be
                // escaped on the way out and decoded by the server for the echo to match.
                var request = RestRequest.Get().WithUrl("items/{id}").AddUrlSegment("id", 7).AddQueryString("q", "a b");

                var response = api.Execute<Reply>(request, CancellationToken.None).Result;

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The path starts with /api/ because the base address ends in api/ and the
                // relative url is appended to it.
                Assert.Equal("/api/items/7", response.Data.Path);
                Assert.Equal("a b", response.Data.Q);
            }
        }

        [Fact]
        public void RestApiTurnsErrorStatusesIntoTypedErrors()
        {
            using (var server = new LoopbackServer())
            using (var api = server.CreateApi(new HttpClient()))
            {
                // GetBaseException reaches the innermost exception, whatever wrapping the typed
                // Execute adds, and that must be the 401's authentication error.
                var auth = Fault(api.Execute<Reply>(RestRequest.Get().WithUrl("status/401"), CancellationToken.None));
                Assert.IsType<RestAuthenticationError>(auth.GetBaseException());

                // The untyped Execute faults with the error itself, as the sessions' re-login expects.
                var notFound = Fault(api.Execute(RestRequest.Get().WithUrl("status/404"), CancellationToken.None));
                Assert.IsType<NotFoundError>(notFound.InnerException);

                var conflict = Fault(api.Execute<Reply>(RestRequest.Get().WithUrl("status/412"), CancellationToken.None));
                // A 412 becomes a concurrency violation that keeps the response, so its status can
                // still be read.
                var violation = Assert.IsType<RestConcurrencyViolationError>(conflict.GetBaseException());
                Assert.Equal(HttpStatusCode.PreconditionFailed, violation.Response.StatusCode);
            }
        }

        [Fact]
        public void RestApiRequestThatTimesOutFails()
        {
            using (var server = new LoopbackServer())
            {
                var client = new HttpClient();
                using (var api = server.CreateApi(client))
                {
                    // Creating the RestApi is expected to have set the client's timeout to 20
                    // seconds in place of HttpClient's default. The test then shortens it.
                    Assert.Equal(TimeSpan.FromSeconds(20), client.Timeout);
                    client.Timeout = TimeSpan.FromMilliseconds(300);

                    // The server holds the slow path until Release is set, so the 300 ms timeout
                    // must fault the task first.
                    var task = api.Execute<Reply>(RestRequest.Get().WithUrl("slow"), CancellationToken.None);

                    Assert.NotNull(Fault(task));
                    // Releases the held request so the server's answering task ends.
                    server.Release.Set();
                }
            }
        }

        [Fact]
        public void BrowseTreeSupportBuildsAndParsesIds()
        {
            var tags = new TagManager();
            var tree = new BrowseTreeSupport("qobuz", tags);

            // A container with no parent starts the path: its name and value become Genre/rock.
            var genre = tree.CreateContainer(null, "Genre", "rock", tags.Container.Title);
            // The album appends AlbumId/42 to its parent's path, and its extra entries follow
            // type=Album in the query, giving the id asserted below.
            var album = tree.CreateAlbum(genre, "42", new Dictionary<string, string> { ["mix"] = "1" });

            Assert.Equal("endpoint://qobuz/Genre/rock/AlbumId/42?type=Album&mix=1", album.Id);
            Assert.Equal(EDatumType.Album, tree.GetDatumType(album));
            Assert.Equal("42", tree.GetKeyId(album));
            // Search finds a value by its path segment name anywhere on the id, here the parent
            // genre.
            Assert.Equal("rock", tree.Search(album, "Genre"));
            Assert.Equal(new[] { tags.Audio.Album }, album.Type);
            // The id names the endpoint it was made for, so a tree for another endpoint name
            // refuses it.
            Assert.False(new BrowseTreeSupport("tidal", tags).Supports(album));
        }

        [Fact]
        public void ListSnapshotReadInPagesThroughWatchableSnapshot()
        {
            using (var thread = new TestWatchableThread())
            {
                var errors = new List<Exception>();
                // Five ints become datums whose ids are the numbers as text. Reported failures
                // collect in errors.
                IWatchableSnapshot<IMediaDatum> snapshot = new WatchableSnapshot<int>(thread, new ListSnapshot<int>(new[] { 10, 11, 12, 13, 14 }),
                    i => new MediaDatum(i.ToString()), errors.Add, () => { });

                // Pages of 3 from 0 and of 2 from 3 cover all five items without overlap, and each
                // fragment keeps the index it was read from.
                var first = ReadPage(snapshot, 0, 3);
                var second = ReadPage(snapshot, 3, 2);

                Assert.Equal(5u, snapshot.Total);
                Assert.Equal(0u, first.Index);
                Assert.Equal(new[] { "10", "11", "12" }, first.Data.Select(d => d.Id));
                Assert.Equal(3u, second.Index);
                Assert.Equal(new[] { "13", "14" }, second.Data.Select(d => d.Id));

                // A page past the end is refused through the error callback.
                snapshot.Read(4, 2, f => { });
                // Index 4 plus count 2 reaches 6, past the Total of 5, so exactly one error is
                // recorded.
                Assert.Single(errors);
            }
        }

        [Fact]
        public void RecoverableSessionMakesFailedSessionAgainThenReportsErrors()
        {
            using (var thread = new TestWatchableThread())
            {
                // With one failure, only the first session's first List fails.
                var endpoint = new FailingEndpoint(1);
                var snapshots = new List<IWatchableSnapshot<IMediaDatum>>();
                AggregateException error = null;
                var tag = new TagManager().Browse.Featured;
                // The test shows that with 1 as the last argument, a failure leads to one new
                // session and a second failure is then reported.
                var session = endpoint.CreateRecoverableSession("test", new[] { "en" }, 1);

                // The asserts right after expect the whole request, retry included, to be done
                // when Execute returns.
                thread.Execute(() => session.List(tag, snapshots.Add, e => error = e));

                // The first session failed; the second ran the request again.
                Assert.Equal(2, endpoint.Created);
                Assert.Single(snapshots);
                Assert.Null(error);

                // With two failures, the current session fails, its replacement fails too, and the
                // recoverable session gives up.
                endpoint.Failures = 2;
                thread.Execute(() => session.List(tag, snapshots.Add, e => error = e));

                // Both failures come back together, one inner exception each, and no second
                // snapshot is added.
                Assert.Equal(2, error.InnerExceptions.Count);
                Assert.Single(snapshots);
                thread.Execute(session.Dispose);
            }
        }

        [Fact]
        public void CredentialsLoginAndLogoutEndWhenTheServiceCallIsCancelled()
        {
            using (var thread = new TestWatchableThread())
            {
                // A service call that times out ends cancelled, as HttpClient's do.
                var authenticator = new CredentialsSubscriptionAuthenticator(thread, new CancelledCredentials(thread));

                // Waiting on the handle counts a cancelled or faulted end as finished; only a hang
                // fails the assertion.
                Assert.True(((IAsyncResult)authenticator.Login(CancellationToken.None)).AsyncWaitHandle.WaitOne(kTimeoutMs), "Login hung");
                Assert.True(((IAsyncResult)authenticator.Logout(null, CancellationToken.None)).AsyncWaitHandle.WaitOne(kTimeoutMs), "Logout hung");
            }
        }

        /// <summary>
        /// Reads one page and blocks up to the timeout for its fragment. SetResult would throw if
        /// the same read called back twice.
        /// </summary>
        private static IWatchableFragment<IMediaDatum> ReadPage(IWatchableSnapshot<IMediaDatum> aSnapshot, uint aIndex, uint aCount)
        {
            var done = new TaskCompletionSource<IWatchableFragment<IMediaDatum>>();
            aSnapshot.Read(aIndex, aCount, CancellationToken.None, f => done.SetResult(f));
            Assert.True(done.Task.Wait(kTimeoutMs));
            return done.Task.Result;
        }

        /// <summary>
        /// Waits on the handle, which does not throw as Task.Wait would. It then requires a fault
        /// and returns the AggregateException for the caller to inspect.
        /// </summary>
        private static AggregateException Fault(Task aTask)
        {
            Assert.True(((IAsyncResult)aTask).AsyncWaitHandle.WaitOne(kTimeoutMs));
            Assert.True(aTask.IsFaulted);
            return aTask.Exception;
        }

        /// <summary>
        /// Password credentials whose login and clear both end cancelled.
        /// </summary>
        private sealed class CancelledCredentials : ICredentialsServiceSubscription
        {
            public CancelledCredentials(IWatchableThread aThread)
            {
                // The watchable starts with credentials present, so the authenticator has a user
                // to log in.
                Credentials = new Watchable<CyreTro.Os.App.ICredentials>(aThread, "credentials", new CyreTro.Os.Credentials(true, "listener", true, true, "Ok", "token"));
            }

            public ECredentialsType Type => ECredentialsType.eUsernamePassword;
            public IWatchable<CyreTro.Os.App.ICredentials> Credentials { get; }
            /// <summary>
            /// An already-cancelled token makes these tasks end cancelled at once, as an HttpClient
            /// call that timed out does.
            /// </summary>
            public Task<string> Login() => Task.FromCanceled<string>(new CancellationToken(true));
            public Task<string> ReLogin() => Login();
            public Task Clear() => Task.FromCanceled(new CancellationToken(true));
            public Task Set(string aUsername, string aPassword) => Task.CompletedTask;
            public Task SetEnabled(bool aEnabled) => Task.CompletedTask;
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// An endpoint whose sessions fail their next requests, Failures times in all.
        /// </summary>
        private class FailingEndpoint : IProxyMediaEndpoint
        {
            /// <summary>
            /// Counts down on every failed List, across all sessions of this endpoint. The test
            /// sets it again between requests.
            /// </summary>
            public int Failures;
            /// <summary>
            /// Counts CreateSession calls, which shows how many sessions the recoverable session
            /// made.
            /// </summary>
            public int Created;

            public FailingEndpoint(int aFailures)
            {
                Failures = aFailures;
            }

            public string Id => "failing";
            public string Name => "Failing";
            public IEnumerable<string> Attributes => new[] { "List" };
            public string ManufacturerName => null;

            /// <summary>
            /// Answers at once on the caller's thread with a new session sharing this endpoint's
            /// counters.
            /// </summary>
            public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
            {
                Created++;
                aCallback(new Session(this));
            }

            public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
            {
            }

            public void Dispose()
            {
            }

            private class Session : IMediaEndpointSession
            {
                private readonly FailingEndpoint iEndpoint;
                /// <summary>
                /// List relies on this being set through Error before a failing request calls it.
                /// </summary>
                private Action<Exception> iError;

                public Session(FailingEndpoint aEndpoint)
                {
                    iEndpoint = aEndpoint;
                }

                public IWatchableSnapshot<IMediaDatum> Snapshot { get; private set; }
                public Action<Exception> Error { set { iError = value; } }

                public void List(ITag aTag, Action aCallback)
                {
                    // While failures remain, the request reports an error and never calls
                    // aCallback.
                    if (iEndpoint.Failures > 0)
                    {
                        iEndpoint.Failures--;
                        iError(new Exception("failed"));
                        return;
                    }
                    // A successful List leaves an empty snapshot for the caller to take.
                    Snapshot = new WatchableSnapshot<int>(null, new ListSnapshot<int>(new int[0]), i => null, e => { }, () => { });
                    aCallback();
                }

                public void Browse(IMediaDatum aDatum, Action aCallback) { }
                public void Link(ITag aTag, string aValue, Action aCallback) { }
                public void Match(ITag aTag, string aValue, Action aCallback) { }
                public void Search(string aValue, Action aCallback) { }
                public void Dispose() { }
            }
        }

        /// <summary>
        /// Answers on 127.0.0.1: "items/..." echoes its path and q as JSON, "status/N" replies with
        /// status N, and "slow" waits for Release.
        /// </summary>
        private sealed class LoopbackServer : IDisposable
        {
            private readonly HttpListener iListener = new HttpListener();
            private readonly int iPort;
            /// <summary>
            /// Lets a request to the slow path finish. Dispose sets it too.
            /// </summary>
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim(false);

            public LoopbackServer()
            {
                // Binding port 0 gets a free port from the system. The port is freed straight away
                // for HttpListener to take.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                iListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", iPort));
                iListener.Start();
                // Serves in the background until the listener is closed.
                Task.Run(Serve);
            }

            public RestApi CreateApi(HttpClient aClient)
            {
                return new RestApi(string.Format("http://127.0.0.1:{0}/api/", iPort), new Log(), "test", aClient);
            }

            private async Task Serve()
            {
                while (iListener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContextAsync throws once the listener is closed, which ends the loop.
                        context = await iListener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Each request is answered on its own task, so a held slow request doesn't
                    // stop the others.
                    _ = Task.Run(() => Answer(context));
                }
            }

            private void Answer(HttpListenerContext aContext)
            {
                var path = aContext.Request.Url.AbsolutePath;
                var response = aContext.Response;
                try
                {
                    if (path.StartsWith("/api/status/"))
                    {
                        // The status comes from the path, so /api/status/404 answers 404 with an
                        // empty body.
                        response.StatusCode = int.Parse(path.Substring("/api/status/".Length));
                    }
                    else if (path == "/api/slow")
                    {
                        // Holds the request until Release or the timeout, then answers 200 with no
                        // body.
                        Release.Wait(kTimeoutMs);
                    }
                    else
                    {
                        // Echoes the path and the decoded q value as JSON in Reply's shape.
                        var body = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(new Reply { Path = path, Q = aContext.Request.QueryString["q"] }));
                        response.ContentType = "application/json";
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                    // Closing sends the answer. Any failure while answering is swallowed, so the
                    // answering task never faults.
                    response.Close();
                }
                catch (Exception)
                {
                }
            }

            public void Dispose()
            {
                // Release is set first so a held handler can finish; closing the listener then
                // ends Serve.
                Release.Set();
                iListener.Close();
            }
        }
    }
}
