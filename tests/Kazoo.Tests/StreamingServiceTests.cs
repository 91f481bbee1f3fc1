/*
 * Exercises the streaming-service manager against a local WebServicesHost. The constructor points
 * the Tidal, Qobuz and Ralvivel clients at that host, stacks six topology layers over a
 * TopologyNetwork, builds a StandardHouse over them, and creates the StreamingServiceManager on
 * the network thread watching iRoom. Each test calls AddPlayer to add a device with product,
 * credentials and OAuth services and choose its room. It then drives sign-in through the manager
 * and polls each service's CombinedState. Model state is touched only through iNetwork.Execute,
 * Read and WaitFor, and Dispose tears everything down in reverse order of construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using evtaFen;
using Kazoo.Core;
using meldaTo;
using Newtonsoft.Json.Linq;
using Ralvivel;
using StreamingService;
using StreamingService.OAuth;
using StreamingService.Ralvivel;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The streaming services as the model builds them (StreamingServiceManager) over the house, on a
    /// mock player (the credentials mock, and an OAuth service that keeps the tokens it is given),
    /// against the stand-in web services.
    /// </summary>
    [Collection("Mvx")] // sets the process-wide service addresses, as the booted core's tests do
    public class StreamingServiceTests : IDisposable
    {
        /// <summary>
        /// One visible Playlist source, handed to the product mock so the Kitchen room has a source
        /// to show.
        /// </summary>
        internal const string kSources = "<SourceList><Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source></SourceList>";
        /// <summary>
        /// Written into the credentials' data command after the service id when the player is
        /// added.
        /// </summary>
        private const string kAppId = "QOBUZ_APP_ID";
        /// <summary>
        /// Bounds every blocking wait on a task, so a task that never finishes fails the test after
        /// ten seconds.
        /// </summary>
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host, network and
        /// manager.
        /// </summary>
        private readonly WebServicesHost iHost = WebServicesHost.Start();
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;
        /// <summary>
        /// Kept topmost layer first, so Dispose releases topology6 down to topology1, each before
        /// the layer it wraps.
        /// </summary>
        private readonly List<IDisposable> iLayers = new List<IDisposable>();
        private readonly StandardHouse iHouse;
        /// <summary>
        /// Starts as null, so the manager's services have no device until AddPlayer updates it with
        /// the Kitchen room.
        /// </summary>
        private readonly Watchable<IModelRoom> iRoom;
        private readonly MediaEndpointFavouritesManager iFavourites = new MediaEndpointFavouritesManager();
        /// <summary>
        /// In-memory secure store shared with the manager; the Tidal test reads the saved sign-in
        /// back from it after the manager is gone.
        /// </summary>
        private readonly TokenSettings iTokenSettings = new TokenSettings();
        /// <summary>
        /// Set to null by the Tidal test after it disposes the manager, so Dispose's null check
        /// skips a second disposal.
        /// </summary>
        private StreamingServiceManager iManager;
        /// <summary>
        /// Both are assigned inside AddPlayer's device callback and stay null in any test that
        /// never adds a player.
        /// </summary>
        private ServiceCredentialsMock iCredentials;
        private DeviceOAuth iOAuth;

        public StreamingServiceTests()
        {
            // These addresses are static and process-wide, which is why the class sits in the Mvx
            // collection: xUnit does not run tests of one collection in parallel.
            TidalSessionAddresses(iHost.UriOf("tidal").ToString());
            StreamingServiceQobuz.BaseUri = iHost.UriOf("qobuz").ToString();
            RalvivelRestApiFactory.ProductionBaseUri = iHost.UriOf("ralvivel").ToString();
            // Each TopologyN below wraps the previous one; the house reads its rooms from the top
            // layer.
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            var topology1 = new Topology1(iNetwork, iLog);
            var topology2 = new Topology2(topology1, iLog);
            var topology3 = new Topology3(topology2, iLog);
            var topology4 = new Topology4(topology3, iLog);
            var topology5 = new Topology5(topology4, iLog);
            var topology6 = new Topology6(topology5, iLog);
            iLayers.AddRange(new IDisposable[] { topology6, topology5, topology4, topology3, topology2, topology1 });
            iHouse = new StandardHouse(iNetwork, topology6.Rooms, iLog);
            var http = new HttpClientFactory(new DefaultMessageHandlerFactory(null));
            iRoom = new Watchable<IModelRoom>(iNetwork, "room", null);
            // Built inside Execute so it is created on the network thread; a registered endpoint
            // is added to favourites through a later Schedule, while unregistering runs inline.
            iNetwork.Execute(() => iManager = new StreamingServiceManager(iLog, iNetwork, null, http, false, iRoom,
                (id, endpoint) => iNetwork.Schedule(() => iFavourites.Register(endpoint)),
                (id, endpoint) => iFavourites.UnRegister(endpoint),
                new StreamingServiceCredentials(iNetwork, new WriteableSettings()), iTokenSettings,
                new RalvivelDeviceDescription("install", "Kazoo", "1.0.0", new[] { "en" })));
        }

        public void Dispose()
        {
            // The manager goes first and on the network thread, then the house, layers, network
            // and thread, and the web host last.
            iNetwork.Execute(() => iManager?.Dispose());
            iHouse.Dispose();
            iLayers.ForEach(l => l.Dispose());
            iNetwork.Dispose();
            iThread.Dispose();
            iHost.Dispose();
        }

        /// <summary>
        /// The chained assignment points both the API and the auth base address at the same host
        /// entry.
        /// </summary>
        private static void TidalSessionAddresses(string aUri) =>
            CyreTro.Tidal.TidalSessionOptions.kDefaultBaseUri = CyreTro.Tidal.TidalSessionOptions.kDefaultAuthBaseUri = aUri;

        private static T Wait<T>(Task<T> aTask)
        {
            // Fails with "timed out" instead of blocking; Result then rethrows any fault inside an
            // AggregateException.
            Assert.True(aTask.Wait(kTimeout), "timed out");
            return aTask.Result;
        }

        /// <summary>
        /// A player in the Kitchen with a Playlist source and the credentials and OAuth services, chosen as the room.
        /// </summary>
        private void AddPlayer()
        {
            iNetwork.AddDevice("udn-1", device =>
            {
                device.Add<IProxyProduct>(new ServiceProductMock(device, "Kitchen", "Main", kSources, "Info Time", "Peldevio", "Model", "P1", string.Empty, iLog));
                // The credentials mock is told it supports only the Qobuz service id, then
                // receives that id and kAppId as its data.
                device.Add<IProxyCredentials>(iCredentials = new ServiceCredentialsMock(device, new[] { StreamingServiceQobuz.kServiceId }, iLog));
                iCredentials.Execute(new[] { "data", StreamingServiceQobuz.kServiceId, kAppId });
                device.Add<IProxyOAuth>(iOAuth = new DeviceOAuth(device, iLog));
            });
            // Rooms appear asynchronously through the topology layers; Single below throws unless
            // exactly one room exists.
            iNetwork.WaitFor(() => iHouse.RoomsAvailable.Values.Any(r => r.Name == "Kitchen"));
            // Updating iRoom on the network thread is what binds the manager's services to this
            // room's device.
            iNetwork.Execute(() => iRoom.Update(new ModelRoom(iHouse.RoomsAvailable.Values.Single())));
        }

        /// <summary>
        /// Blocks on the credentials task for the Qobuz id and reads the username the player holds.
        /// </summary>
        private string Username() => iNetwork.Read(() => ((IPasswordCredentials)iCredentials.Get(StreamingServiceQobuz.kServiceId).Result).Username);

        /// <summary>
        /// Blocks for the first value CombinedState emits and returns it.
        /// </summary>
        private StreamingServiceStateCollection State(IStreamingService aService) => aService.CombinedState.Take(1).Wait();

        private void WaitForState(IStreamingService aService, EStreamingServiceState aState) =>
            iNetwork.WaitFor(() => State(aService).State == aState);

        [Fact]
        public void ARoomWhoseDeviceSupportsQobuzShowsItNotSignedIn()
        {
            AddPlayer();
            // UPLogin with a null endpoint is the not-signed-in state for a username and password
            // service.
            WaitForState(iManager.Qobuz, EStreamingServiceState.UPLogin);
            Assert.Equal("Requires login", State(iManager.Qobuz).StatusMessage);
            Assert.Null(iManager.Qobuz.Endpoint.Take(1).Wait());
        }

        [Fact]
        public void AWrongPasswordGivesTheInvalidLoginState()
        {
            AddPlayer();
            WaitForState(iManager.Qobuz, EStreamingServiceState.UPLogin);
            // The host refuses this password, so Login returns false and only the status message
            // changes; the state stays UPLogin and the player keeps an empty username.
            Assert.False(Wait(iManager.Qobuz.UsernamePasswordHandler.Login("listener", "wrong")));
            iNetwork.WaitFor(() => State(iManager.Qobuz).StatusMessage == "Invalid username and password combination");
            Assert.Equal(EStreamingServiceState.UPLogin, State(iManager.Qobuz).State);
            Assert.Empty(Username());
        }

        [Fact]
        public void RefusedDetailsAreNotReplayedWhenTheDeviceHoldsNone()
        {
            AddPlayer();
            WaitForState(iManager.Qobuz, EStreamingServiceState.UPLogin);
            Assert.False(Wait(iManager.Qobuz.UsernamePasswordHandler.Login("listener", "wrong")));
            iNetwork.WaitFor(() => State(iManager.Qobuz).StatusMessage == "Invalid username and password combination");

            // New data with a different app id returns the status to "Requires login", and the
            // refused details are not sent again, so the username stays empty.
            iNetwork.Execute(() => iCredentials.Execute(new[] { "data", StreamingServiceQobuz.kServiceId, "other" }));
            iNetwork.WaitFor(() => State(iManager.Qobuz).StatusMessage == "Requires login");
            Assert.Empty(Username());
        }

        [Fact]
        public void TidalDeviceCodeLoginHandsTheTokenToTheDeviceAndARefreshReplacesIt()
        {
            AddPlayer();
            var tidal = iManager.Tidal;
            WaitForState(tidal, EStreamingServiceState.OAuthLogin);

            // The flow's user code is approved directly on the host's Tidal service, which lets
            // the completion callback resolve with the signed-in account.
            var flow = Wait(tidal.OAuthHandler.BeginLimitedInputFlow());
            iHost.Service<Tidal>().ApproveDevice(flow.UserAuthCode);
            Assert.Equal("listener@example.com", Wait(flow.CompletionCallback).Username);
            WaitForState(tidal, EStreamingServiceState.Available);
            // Sign-in hands exactly one token to the device through SetToken, and its value
            // carries the host's refresh-token prefix.
            var token = iOAuth.Tokens.Single();
            Assert.StartsWith("rt-", token.Value);

            Assert.True(tidal.OAuthHandler.ForceRefreshToken().Wait(kTimeout));
            // Sets counts every SetToken call, so a count above one means the refresh reached the
            // device; the unchanged single key shows it replaced the value under the same token
            // id.
            iNetwork.WaitFor(() => iOAuth.Sets > 1);
            Assert.Equal(token.Key, iOAuth.Tokens.Single().Key);

            // Shutting down keeps the saved sign-in for the next start.
            iNetwork.Execute(() => iManager.Dispose());
            iManager = null;
            // Reads the tokens back through a fresh OAuthTokenSecureStorage over the same settings
            // the disposed manager wrote.
            var saved = new OAuthTokenSecureStorage(iTokenSettings).GetTokens(StreamingServiceTidal.kServiceId).Single();
            Assert.Equal("listener@example.com", saved.Username);
            Assert.StartsWith("rt-", saved.RefreshToken);
        }

        private sealed class ModelRoom : IModelRoom
        {
            public ModelRoom(IStandardRoom aRoom) { Room = aRoom; }
            public IStandardRoom Room { get; }
        }

        private sealed class WriteableSettings : IWriteableSettings
        {
            private readonly Dictionary<string, string> iValues = new Dictionary<string, string>();
            /// <summary>
            /// A missing key reads as null.
            /// </summary>
            public string this[string aKey] => iValues.TryGetValue(aKey, out var value) ? value : null;
            public void Set(string aKey, string aValue) => iValues[aKey] = aValue;
        }

        private sealed class TokenSettings : ISecureSettings
        {
            private readonly Dictionary<string, string> iValues = new Dictionary<string, string>();
            /// <summary>
            /// Values are kept as given, without encryption; the typed accessors and ToJson throw
            /// NotSupportedException and Flush does nothing.
            /// </summary>
            public string GetValueOrDefaultDecrypted(string key, string defaultValue) => iValues.TryGetValue(key, out var value) ? value : defaultValue;
            public void AddOrUpdateValueEncrypted(string key, string value) => iValues[key] = value;
            public T GetValueOrDefault<T>(string aKey, T aDefault) => throw new NotSupportedException();
            public void AddOrUpdateValue<T>(string aKey, T aValue) => throw new NotSupportedException();
            public void Flush() { }
            public string ToJson => throw new NotSupportedException();
        }

        /// <summary>
        /// The player's OAuth service for TIDAL: it keeps the tokens the app sets and lists them in its status.
        /// </summary>
        internal sealed class DeviceOAuth : ServiceOAuth
        {
            /// <summary>
            /// Maps token id to refresh token; locked so Tokens can copy it while SetToken or
            /// ClearShortLivedToken write.
            /// </summary>
            private readonly Dictionary<string, string> iTokens = new Dictionary<string, string>();
            /// <summary>
            /// Counts SetToken calls and is published as updateId in each status.
            /// </summary>
            private int iSets;

            public DeviceOAuth(IInjectorDevice aDevice, ILog aLog) : base(aDevice, aLog)
            {
                supportedServices.Add("tidalhifi.com");
                // Publishes the supported service with an empty token list, so the app sees the
                // service before any token is set.
                Publish();
            }

            public KeyValuePair<string, string>[] Tokens { get { lock (iTokens) return iTokens.ToArray(); } }
            public int Sets => iSets;

            /// <summary>Its status changes only when its token list does, since the app sets its token again on each status.</summary>
            public override Task SetToken(string serviceId, string tokenId, string refreshToken, bool isLongLived) =>
                Start(() => { bool added; lock (iTokens) { added = !iTokens.ContainsKey(tokenId); iTokens[tokenId] = refreshToken; } iSets++; if (added) Publish(); });

            public override Task ClearShortLivedToken(string serviceId, string tokenId) =>
                Start(() => { lock (iTokens) iTokens.Remove(tokenId); Publish(); });

            public override Task<IServiceStatus> GetServiceStatus() => Task.FromResult(ServiceStatus.Value);
            public override Task ClearToken(string serviceId, string tokenId) => throw new NotSupportedException();
            public override Task ClearLongLivedToken(string serviceId, string tokenId) => throw new NotSupportedException();
            public override Task ClearShortLivedTokens(string serviceId) => throw new NotSupportedException();
            public override Task ClearLongLivedTokens(string serviceId) => throw new NotSupportedException();
            public override Task ClearAllTokens(string serviceId) => throw new NotSupportedException();

            private void Publish()
            {
                // Every token is listed as short-lived whatever isLongLived SetToken received. For
                // example, the first SetToken raises iSets to 1 before Publish, so that status
                // carries updateId 1 and one token.
                var tokens = new JArray(Tokens.Select(t => new JObject { ["id"] = t.Key, ["isLongLived"] = false }));
                watchableServiceStatus.Update(CyreTro.Os.ServiceStatus.FromJson(new JObject
                {
                    ["updateId"] = iSets,
                    ["services"] = new JArray(new JObject { ["id"] = "tidalhifi.com", ["visible"] = true, ["tokens"] = tokens })
                }));
            }
        }
    }
}
