/*
 * Tests the device service wrappers on a single device in a TopologyNetwork. One group uses the
 * Product, ConfigApp, Zones and Credentials mocks, changed through their Execute command words or
 * through proxy calls. The other group wraps generated control-point proxies, built with a null
 * device, in the Network service classes. Those proxies answer actions through ActionHandler and
 * set evented properties through ReportEvent. Every check goes through a proxy from CreateProxy,
 * and watchable values are read on the network thread through Read or WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os;
using CyreTro.Os.App;
using lorbeTor.Topology.Configuration;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The Product, Volkano, Zones, ConfigApp and Credentials services, read through IDevice.Create as callers
    /// read them: the mocks' commands and the stand-in device's values reach their proxies.
    /// </summary>
    public class DeviceServiceTests : IDisposable
    {
        /// <summary>
        /// Defines two sources, Playlist visible and Radio hidden, and their order in the XML
        /// becomes their Index. The string holds no spaces, so a command split on spaces keeps it
        /// as one word.
        /// </summary>
        private const string kSourceXml = "<SourceList><Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source>"
            + "<Source><Name>Radio</Name><Type>Radio</Type><Visible>false</Visible><SystemName>Radio</SystemName></Source></SourceList>";
        /// <summary>
        /// JSON for four configuration keys, one of each value type. There is a numeric key with
        /// bounds, a default of 80 and the reboot flag, a string key with length bounds, an integer
        /// enum and a string enum.
        /// </summary>
        private const string kKeys = "[{\"key\":\"Volume.Max\",\"type\":\"Numeric\",\"reboot\":true,\"meta\":{\"min\":10,\"max\":100,\"default\":80}},"
            + "{\"key\":\"Room\",\"type\":\"string\",\"meta\":{\"min_len\":1,\"max_len\":20}},"
            + "{\"key\":\"Mode\",\"type\":\"enum\",\"meta\":{\"vals\":[0,1]}},"
            + "{\"key\":\"Region\",\"type\":\"string-enum\",\"meta\":{\"vals\":[\"eu\",\"us\"]}}]";

        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;

        public DeviceServiceTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
        }

        public void Dispose()
        {
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// Adds a device holding the services, on the network thread as an injector does.
        /// </summary>
        private void AddDevice(Action<InjectorDevice> aAddServices) => iNetwork.AddDevice("udn-1", aAddServices);

        private T CreateProxy<T>() where T : IProxy => iNetwork.CreateProxy<T>();

        private TValue Read<TValue>(Func<TValue> aRead) => iNetwork.Read(aRead);

        private void WaitFor(Func<bool> aCondition) => iNetwork.WaitFor(aCondition);

        private ServiceProductMock AddProductMock()
        {
            ServiceProductMock service = null;
            // The mock starts with an empty source list, so it has no sources until a sourcexml
            // command arrives.
            AddDevice(d => d.Add<IProxyProduct>(service = new ServiceProductMock(d, "Kitchen", "Main", "<SourceList/>", "Info Cloud", "Maker", "Model", "P1", "http://127.0.0.1/p.png", iLog)));
            return service;
        }

        [Fact]
        public void ProductMockCommandsChangeWhatItsProxyReports()
        {
            ServiceProductMock service = AddProductMock();
            IProxyProduct proxy = CreateProxy<IProxyProduct>();
            Assert.Equal("Kitchen", Read(() => proxy.Room.Value));

            iNetwork.Execute(() =>
            {
                service.Execute(new[] { "standby", "true" });
                // The words after "room" are joined into Living Room.
                service.Execute(new[] { "room", "Living", "Room" });
                service.Execute(("sourcexml " + kSourceXml).Split(' '));
                // Source 1 is Radio, and it can be selected even though it is not visible.
                service.Execute(new[] { "source", "1" });
            });

            Assert.True(Read(() => proxy.Standby.Value));
            Assert.Equal("Living Room", Read(() => proxy.Room.Value));
            Assert.Equal(1u, Read(() => proxy.SourceIndex.Value));
            IProductSource[] sources = Read(() => proxy.Sources.Value.ToArray());
            Assert.Equal(new[] { "Playlist", "Radio" }, sources.Select(s => s.SystemName));
            Assert.Equal(new[] { 0u, 1u }, sources.Select(s => s.Index));
            Assert.Equal(new[] { true, false }, sources.Select(s => s.Visible));
        }

        [Fact]
        public void ProductMockRefusesSourcePastItsSourceList()
        {
            AddProductMock();
            IProxyProduct proxy = CreateProxy<IProxyProduct>();

            // With an empty source list even index 0 is past the end. The call is made on the
            // network thread, its task faults, and the index stays 0.
            Task set = Read(() => proxy.SetSourceIndex(0));

            Assert.Throws<AggregateException>(() => set.Wait(10000));
            Assert.Equal(0u, Read(() => proxy.SourceIndex.Value));
        }

        [Fact]
        public void ConfigAppKeysReadBackTypedAndSetValueReachesService()
        {
            ServiceConfigAppMock service = null;
            AddDevice(d => d.Add<IProxyConfigApp>(service = new ServiceConfigAppMock(d, kKeys, iLog)));
            IProxyConfigApp proxy = CreateProxy<IProxyConfigApp>();

            // GetKeys returns a task, and .Result blocks the test thread until the parsed keys
            // arrive.
            IConfigurationKeyValue[] keys = proxy.GetKeys().Result.ToArray();
            Assert.Equal(new[] { EConfigurationValueType.NumericValue, EConfigurationValueType.StringValue, EConfigurationValueType.EnumValue, EConfigurationValueType.StringEnumValue },
                keys.Select(k => k.Type));
            Assert.True(keys[0].RequiresReboot);
            Assert.Equal(100, keys[0].NumericValueMetadata.MaxValue);
            Assert.Equal(20, keys[1].StringValueMetadata.MaxLength);
            Assert.Equal(new[] { 0, 1 }, keys[2].EnumValueMetadata.Values);
            Assert.Equal(new[] { "eu", "us" }, keys[3].StringEnumValueMetadata.Values);
            // No value was set, so this reads back as "80", the default given in the key's
            // metadata.
            Assert.Equal("80", proxy.GetValue("Volume.Max").Result);

            proxy.SetValue("Room", "Den").Wait(10000);
            // A value set through the proxy and a value set by command both reach the service. An
            // unknown key reads as false and null through TryGetValue, and SetValue on it faults.
            iNetwork.Execute(() => service.Execute(new[] { "set", "Region", "us" }));

            Assert.Equal("Den", service.GetValue("Room").Result);
            Assert.Equal((true, "us"), proxy.TryGetValue("Region").Result);
            Assert.Equal((false, (string)null), proxy.TryGetValue("Missing").Result);
            Assert.Throws<AggregateException>(() => proxy.SetValue("Missing", "x").Wait(10000));
        }

        [Fact]
        public void ZonesMockReportsMappingsSetByCommand()
        {
            ServiceZonesMock service = null;
            AddDevice(d => d.Add<IProxyZones>(service = new ServiceZonesMock(d, iLog)));
            IProxyZones proxy = CreateProxy<IProxyZones>();

            iNetwork.Execute(() =>
            {
                service.Execute(new[] { "map", "sender", "a", "b" });
                service.Execute(new[] { "map", "other", "c" });
                // The second map for sender replaces its earlier outputs a and b, leaving only d.
                service.Execute(new[] { "map", "sender", "d" });
            });

            Assert.Equal(new[] { "other>c", "sender>d" },
                Read(() => proxy.Mappings.Value.Select(m => m.InputUdn + ">" + m.OutputUdn).OrderBy(m => m).ToArray()));
        }

        [Fact]
        public void CredentialsMockReportsCredentialsSetThroughItsProxyUntilCleared()
        {
            ServiceCredentialsMock service = null;
            AddDevice(d => d.Add<IProxyCredentials>(service = new ServiceCredentialsMock(d, new[] { "qobuz.com" }, iLog)));
            IProxyCredentials proxy = CreateProxy<IProxyCredentials>();
            var created = new TaskCompletionSource<ICredentialsSubscription>();
            // Create hands the subscription to its callback, and the TaskCompletionSource carries
            // it back to the test thread.
            iNetwork.Execute(() => proxy.Create("qobuz.com", s => created.SetResult(s)));
            var subscription = (ICredentialsServiceSubscription)created.Task.Result;
            IPasswordCredentials Credentials() => (IPasswordCredentials)subscription.Credentials.Value;

            // Set is called on the network thread and returns a task, which the test waits on
            // outside that thread.
            Assert.True(Read(() => subscription.Set("listener", "secret")).Wait(10000));
            iNetwork.Execute(() => service.Execute("token qobuz.com t-1".Split(' ')));
            // Password is a flag for whether a password is held, not the password text.
            WaitFor(() => Credentials().Username == "listener" && Credentials().Password);
            // Login returns the token that the "token" command set, which is t-1.
            Assert.Equal("t-1", Read(() => subscription.Login()).Result);

            iNetwork.Execute(() => service.Execute("status qobuz.com Login failed".Split(' ')));
            WaitFor(() => Credentials().Status == "Login failed");
            // With the failed status set, ReLogin is expected to fault.
            Assert.Throws<AggregateException>(() => Read(() => subscription.ReLogin()).Wait(10000));

            Assert.True(Read(() => subscription.Clear()).Wait(10000));
            // Clear empties the username and status and drops the password flag.
            WaitFor(() => Credentials().Username == string.Empty && !Credentials().Password && Credentials().Status == string.Empty);
            // The subscription is disposed on the network thread, the same thread it was created
            // on.
            iNetwork.Execute(() => subscription.Dispose());
        }

        [Fact]
        public void NetworkProductAndVolkanoReportWhatTheDeviceHolds()
        {
            // The generated proxies are built with a null device. ActionHandler answers invoked
            // actions and ReportEvent sets evented properties, so the test controls both sides.
            var product = new CpProxyAvCyretroOrgProduct1(null);
            var volkano = new CpProxyPeldevioCoUkVolkano1(null);
            var sent = new List<string>();
            // Records each Product action with its first argument and returns no results. The lock
            // guards the list because actions may come from another thread.
            product.ActionHandler = (action, args) => { lock (sent) sent.Add(action + " " + args[0]); return new object[0]; };
            volkano.ActionHandler = (action, args) =>
            {
                lock (sent) sent.Add(action);
                // Answers ProductId with P7 and any other action with its own name, which is why
                // MacAddress reads back as "MacAddress".
                return new object[] { action == "ProductId" ? "P7" : action };
            };
            // These values are reported before the wrapper services are made, whereas Standby is
            // reported only after the proxy exists.
            product.ReportEvent("ModelName", "Model");
            product.ReportEvent("ProductRoom", "Kitchen");
            product.ReportEvent("SourceXml", kSourceXml);
            AddDevice(d =>
            {
                d.Add<IProxyProduct>(new ServiceProductNetwork(d, product, volkano, iLog));
                d.Add<IProxyVolkano>(new ServiceVolkanoNetwork(d, volkano, iLog));
            });

            IProxyProduct proxy = CreateProxy<IProxyProduct>();
            IProxyVolkano proxyVolkano = CreateProxy<IProxyVolkano>();
            product.ReportEvent("Standby", true);
            proxy.SetSourceIndex(1).Wait(10000);
            proxyVolkano.BootToFallback().Wait(10000);

            Assert.Equal("Model", proxy.ModelName);
            // ProductId on the product proxy comes from the Volkano answer, P7.
            Assert.Equal("P7", proxy.ProductId);
            Assert.Equal("Kitchen", Read(() => proxy.Room.Value));
            Assert.Equal(new[] { "Playlist", "Radio" }, Read(() => proxy.Sources.Value.Select(s => s.Name).ToArray()));
            // Standby was reported after the proxy was made, so the test waits for it to arrive
            // rather than reading it once.
            WaitFor(() => proxy.Standby.Value);
            Assert.Equal("MacAddress", proxyVolkano.MacAddress);
            Assert.Equal("P7", proxyVolkano.ProductId);
            // The list is read under the same lock that the action handlers write under.
            lock (sent)
            {
                Assert.Contains("SetSourceIndex 1", sent);
                Assert.Contains("BootToFallback", sent);
            }
        }

        [Fact]
        public void NetworkProductKeepsSourcesWhenSourceXmlDoesNotParse()
        {
            var product = new CpProxyAvCyretroOrgProduct1(null);
            product.ReportEvent("SourceXml", kSourceXml);
            // Null is passed for the Volkano proxy, because only the evented Product values are
            // used here.
            AddDevice(d => d.Add<IProxyProduct>(new ServiceProductNetwork(d, product, null, iLog)));
            IProxyProduct proxy = CreateProxy<IProxyProduct>();

            // An unclosed SourceList does not parse. The later ProductName event shows the bad XML
            // has been handled once Name reads After.
            product.ReportEvent("SourceXml", "<SourceList>");
            product.ReportEvent("ProductName", "After");
            WaitFor(() => proxy.Name.Value == "After");

            // Both the sources and SourceXml keep the last value that parsed.
            Assert.Equal(2, Read(() => proxy.Sources.Value.Count()));
            Assert.Equal(kSourceXml, Read(() => proxy.SourceXml.Value));
        }

        [Fact]
        public void NetworkZonesAndConfigAppReadTheDevice()
        {
            var zones = new CpProxyPeldevioCoUkZones1(null);
            var config = new CpProxyAvCyretroOrgConfigApp1(null);
            zones.ReportEvent("Mappings", "[{\"input\":\"s\",\"output\":\"r\"}]");
            // GetKeys answers with kKeys, and GetValue answers "v-" plus the key. Any other action
            // throws a ProxyError.
            config.ActionHandler = (action, args) => action == "GetKeys" ? new object[] { kKeys }
                : action == "GetValue" ? new object[] { "v-" + args[0] }
                : throw new ProxyError(801, action);
            AddDevice(d =>
            {
                d.Add<IProxyZones>(new ServiceZonesNetwork(d, zones, iLog));
                d.Add<IProxyConfigApp>(new ServiceConfigAppNetwork(d, config, iLog));
            });
            IProxyZones proxyZones = CreateProxy<IProxyZones>();
            IProxyConfigApp proxyConfig = CreateProxy<IProxyConfigApp>();

            Assert.Equal("s>r", Read(() => string.Join(",", proxyZones.Mappings.Value.Select(m => m.InputUdn + ">" + m.OutputUdn))));
            // Room is among kKeys, so its value comes back as "v-Room". Missing is not among
            // kKeys, so TryGetValue reports false and null.
            Assert.Equal((true, "v-Room"), proxyConfig.TryGetValue("Room").Result);
            Assert.Equal((false, (string)null), proxyConfig.TryGetValue("Missing").Result);
            // SetValue falls to the ProxyError branch of the handler, which faults the returned
            // task.
            Assert.Throws<AggregateException>(() => proxyConfig.SetValue("Room", "x").Wait(10000));
        }
    }
}
