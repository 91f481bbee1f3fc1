/*
 * Tests the cloud account parts against a local web services host. AssociatedDevicesPoller fetches
 * the signed-in account's devices, and AssociatedDevicesWatcher joins them with the Product
 * proxies on the network and with the Cloud service's association status. The socket manager and a
 * single WebSocket connection are checked for how they react when the server drops its sockets. A
 * token the host never issued is shown to be refused. The host is started for each test instance
 * and disposed before the network and the thread. The Authentication class gives out a fixed token
 * and counts renewal requests, so a test can see that the poller asked for one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.Authentication;
using CyreTro.Os.JalleNex.DeviceAssociation;
using CyreTro.Os.JalleNex.Services;
using CyreTro.Os.JalleNex.Socket;
using meldaTo;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The cloud account: the device list from the account stand-in joined with the players on the
    /// network, the association states from a player's Cloud service, and the account's socket.
    /// </summary>
    public class CloudAccountTests : IDisposable
    {
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;
        /// <summary>
        /// Each test reaches the host's CloudAccount through the Cloud property and builds its
        /// addresses from UriOf.
        /// </summary>
        private readonly WebServicesHost iHost = WebServicesHost.Start();
        private readonly HttpClientFactory iHttpClientFactory = new HttpClientFactory(new DefaultMessageHandlerFactory(null));

        public CloudAccountTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
        }

        public void Dispose()
        {
            iHost.Dispose();
            iNetwork.Dispose();
            iThread.Dispose();
        }

        private CloudAccount Cloud => iHost.Service<CloudAccount>();

        /// <summary>
        /// The sign-in as the cloud calls see it; the program's own one comes with the app core.
        /// </summary>
        private sealed class Authentication : IJalleNexAuthentication
        {
            public Authentication(IWatchableThread aThread, string aToken)
            {
                // The status is a watchable on the thread the caller passes in. The poller tests
                // pass the network, and the socket manager test passes the plain test thread.
                Status = new Watchable<IAuthenticationStatus>(aThread, "status", new AuthenticationStatus(aToken));
            }

            public IWatchable<IAuthenticationStatus> Status { get; }
            /// <summary>
            /// This is a public field so Interlocked can increment it by reference. The status
            /// never changes, so the count is the only sign that a renewal was asked for.
            /// </summary>
            public int Renewals;

            public void TryRenewToken()
            {
                Interlocked.Increment(ref Renewals);
            }
        }

        /// <summary>
        /// A player with a Product service (product id P1, with the Cloud attribute) and a Cloud
        /// service, listed as Topology1 lists the network's products.
        /// </summary>
        private IWatchableUnordered<IProxyProduct> AddPlayer(string aAssociationStatus, out ServiceCloudMock aCloud)
        {
            ServiceCloudMock cloud = null;
            iNetwork.AddDevice("udn-1", device =>
            {
                device.Add<IProxyProduct>(new ServiceProductMock(device, "Kitchen", "Main", "<SourceList/>", "Info Cloud", "Maker", "Model", "P1", "", iLog));
                device.Add<IProxyCloud>(cloud = new ServiceCloudMock(device, aAssociationStatus, iLog));
            });
            aCloud = cloud;
            // The products list is built on the network, and the proxy is added inside Execute,
            // because the watcher reads the list on that thread.
            var products = new WatchableUnordered<IProxyProduct>(iNetwork);
            IProxyProduct product = iNetwork.CreateProxy<IProxyProduct>();
            iNetwork.Execute(() => products.Add(product));
            return products;
        }

        private static ECloudAssociationState StateOf(AssociatedDevicesWatcher aWatcher, string aProductId)
        {
            // A product id missing from the watcher's list reads as NotReady. A WaitFor on any
            // other state therefore keeps polling until the device appears.
            return aWatcher.Devices.Value.SingleOrDefault(d => d.ProductId == aProductId)?.AssociationState.Value ?? ECloudAssociationState.NotReady;
        }

        [Fact]
        public void WatcherJoinsTheAccountsDevicesWithThePlayersOnTheNetwork()
        {
            string token = Cloud.SignIn("ann");
            // P1 is both on the account and on the network, while S9 is on the account only.
            Cloud.AddDevice("ann", "P1", "Kitchen", "Model");
            Cloud.AddDevice("ann", "S9", "Holiday home", "Other");
            IWatchableUnordered<IProxyProduct> products = AddPlayer("Associated", out _);
            var authentication = new Authentication(iNetwork, token);
            AssociatedDevicesPoller poller = null;
            // The poller is built on the network thread, and it is disposed there at the end of
            // the test.
            iNetwork.Execute(() => poller = new AssociatedDevicesPoller(iNetwork, iHttpClientFactory, authentication, iHost.UriOf("cloud").ToString(), iLog));
            using (var watcher = new AssociatedDevicesWatcher(iNetwork, products, poller.Devices, authentication.Status, iLog))
            {
                iNetwork.WaitFor(() => StateOf(watcher, "P1") == ECloudAssociationState.AssociatedToCurrentUser);
                // S9 has no player on the network, so it gets DeviceNotPresent. P1 is listed,
                // present and reports Associated, so it gets AssociatedToCurrentUser.
                iNetwork.WaitFor(() => StateOf(watcher, "S9") == ECloudAssociationState.DeviceNotPresent);

                // Both devices are listed whichever side they come from. The model names are
                // sorted so their order does not matter.
                Assert.Equal(new[] { "Model", "Other" }, iNetwork.Read(() => watcher.Devices.Value.Select(d => d.ModelName).OrderBy(m => m).ToArray()));
            }
            iNetwork.Execute(poller.Dispose);
        }

        [Fact]
        public void LocalDeviceFollowsThePlayersAssociationStatus()
        {
            IWatchableUnordered<IProxyProduct> products = AddPlayer("NotAssociated", out ServiceCloudMock cloud);
            var accountDevices = new Watchable<IEnumerable<IAssociatedDevice>>(iNetwork, "devices", Enumerable.Empty<IAssociatedDevice>());
            // An AuthenticationStatus built without a token, together with an empty account list,
            // leaves the watcher only the player's own status to go on.
            var signedOut = new Watchable<IAuthenticationStatus>(iNetwork, "status", new AuthenticationStatus());
            using (var watcher = new AssociatedDevicesWatcher(iNetwork, products, accountDevices, signedOut, iLog))
            {
                iNetwork.WaitFor(() => StateOf(watcher, "P1") == ECloudAssociationState.NotAssociated);
                // Commands are sent to the Cloud mock on the network thread, the same thread the
                // watcher reads on.
                iNetwork.Execute(() => cloud.Execute(new[] { "associationstatus", "Unclaimed" }));
                iNetwork.WaitFor(() => StateOf(watcher, "P1") == ECloudAssociationState.Unclaimed);
                iNetwork.Execute(() => cloud.Execute(new[] { "associationstatus", "Associated" }));

                // Associated to someone, but not to the user: not signed in, and not on the account's list.
                iNetwork.WaitFor(() => StateOf(watcher, "P1") == ECloudAssociationState.Associated);
            }
        }

        [Fact]
        public void SocketConnectsAgainAfterTheServerDropsIt()
        {
            string token = Cloud.SignIn("ann");
            var hellos = new SemaphoreSlim(0);
            // Built on the test thread rather than the network, because the manager is started and
            // disposed through iThread.
            var authentication = new Authentication(iThread, token);
            string cloud = iHost.UriOf("cloud").ToString().TrimEnd('/');
            var manager = new SocketManager(authentication, new SocketSessionsEndpoint(iLog, iHttpClientFactory), new ClientWebSocketFactory(),
                cloud, "ws" + cloud.Substring(4), iLog);
            manager.ReceivedMessages.Subscribe(m =>
            {
                // Only hello messages are counted. One is expected for the first connection and
                // one for the reconnect, so the semaphore is waited on twice.
                if (new SocketMessageFactory().Create(Encoding.UTF8.GetString(m.Message)).Type == "JALLENEX_WEBSOCKET_HELLO")
                {
                    hellos.Release();
                }
            });
            iThread.Execute(manager.Start);
            Assert.True(hellos.Wait(10000));

            Cloud.DropSockets();

            // This second wait allows longer than the first, giving the manager time to notice the
            // drop and connect again.
            Assert.True(hellos.Wait(30000));
            iThread.Execute(manager.Dispose);
        }

        [Fact]
        public void ConnectionStopsListeningOnceTheServerDropsIt()
        {
            string cloud = iHost.UriOf("cloud").ToString().TrimEnd('/');
            // Opens a socket session with a fresh token, then builds the WebSocket address from
            // the endpoint whose relation is "connect".
            SocketSessionsConnectResponse session = new SocketSessionsEndpoint(iLog, iHttpClientFactory)
                .Connect(new Uri(cloud + "/ws/sessions"), Cloud.SignIn("ann"), CancellationToken.None).Result;
            var hello = new SemaphoreSlim(0);
            int errors = 0;
            using (var connection = new WebSocketClientConnection(new ClientWebSocketFactory(), false, iLog))
            {
                connection.Connect(new Uri("ws" + cloud.Substring(4) + session.Endpoints.Single(e => e.Relation == "connect").Endpoint), CancellationToken.None).Wait();
                // Any message releases the semaphore, and every error raises the count.
                connection.Listen(m => hello.Release(), e => Interlocked.Increment(ref errors));
                Assert.True(hello.Wait(10000));

                Cloud.DropSockets();

                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref errors) > 0, 10000));
                // After the first error the test waits another half second and still expects
                // exactly one. A dropped connection must report once and then stop listening.
                Thread.Sleep(500);
                Assert.Equal(1, Volatile.Read(ref errors));
            }
        }

        [Fact]
        public void RefusedTokenGivesInvalidTokenException()
        {
            // Unlike the socket tests, the trailing slash is kept here, so paths are appended
            // without a leading slash.
            string cloud = iHost.UriOf("cloud").ToString();
            using (HttpClient client = iHttpClientFactory.CreateClient())
            {
                // The devices call and the sessions call both surface InvalidTokenException once
                // their tasks are awaited.
                var devices = new Devices(new ServiceConfiguration(client, "never-issued", cloud));
                Assert.Throws<InvalidTokenException>(() => devices.GetAsync(CancellationToken.None).GetAwaiter().GetResult());
            }
            var sessions = new SocketSessionsEndpoint(iLog, iHttpClientFactory);
            Assert.Throws<InvalidTokenException>(() => sessions.Connect(new Uri(cloud + "ws/sessions"), "never-issued", CancellationToken.None).GetAwaiter().GetResult());

            // The poller asks for a new token when the cloud refuses the one it has.
            var authentication = new Authentication(iNetwork, "never-issued");
            AssociatedDevicesPoller poller = null;
            iNetwork.Execute(() => poller = new AssociatedDevicesPoller(iNetwork, iHttpClientFactory, authentication, cloud, iLog));
            // Nothing succeeds here, so the poller's only visible reaction to the refused token is
            // a call to TryRenewToken.
            iNetwork.WaitFor(() => authentication.Renewals > 0);
            iNetwork.Execute(poller.Dispose);
        }
    }
}
