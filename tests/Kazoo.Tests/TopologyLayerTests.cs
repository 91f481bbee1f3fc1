/*
 * Builds the six topology layers over one TopologyNetwork, each layer taking the one below it, and
 * checks what the top layer reports as mock players are added, changed and removed. Players are
 * injected through AddPlayer with a product mock and optional extra services. Tests then block in
 * iNetwork.WaitFor until the layers have caught up, and read results through iNetwork.Read. The
 * last test drives TopologyVolkano directly: it captures the add and remove callbacks its factory
 * receives, so a hand-built CpDevice can be announced and withdrawn. Teardown runs in reverse
 * build order, with the thread last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Net.ControlPoint;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The topology layers stacked as Application.Init stacks them, over devices with mock
    /// services added to the network; and the Volkano topology fed by hand.
    /// </summary>
    [Collection("Players")]
    public class TopologyLayerTests : IDisposable
    {
        /// <summary>
        /// Source list template with two sources. Playlist is always the first; the second takes
        /// {0} as its name and {1} as both its type and its system name. For example,
        /// AddPlayer(..., "Streamer", "Analog") yields a second source named Streamer of type
        /// Analog.
        /// </summary>
        private const string kSources = "<SourceList><Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source>"
            + "<Source><Name>{0}</Name><Type>{1}</Type><Visible>true</Visible><SystemName>{1}</SystemName></Source></SourceList>";

        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;
        private readonly Topology1 iTopology1;
        private readonly Topology2 iTopology2;
        private readonly Topology3 iTopology3;
        private readonly Topology4 iTopology4;
        private readonly Topology5 iTopology5;
        private readonly Topology6 iTopology6;

        public TopologyLayerTests()
        {
            // Every layer sees devices only through this network, and each constructor below takes
            // the layer directly beneath it, so the stack must be built in this order.
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iTopology1 = new Topology1(iNetwork, iLog);
            iTopology2 = new Topology2(iTopology1, iLog);
            iTopology3 = new Topology3(iTopology2, iLog);
            iTopology4 = new Topology4(iTopology3, iLog);
            iTopology5 = new Topology5(iTopology4, iLog);
            iTopology6 = new Topology6(iTopology5, iLog);
        }

        public void Dispose()
        {
            // Disposed top down, the reverse of construction, so each layer is torn down while the
            // layer it reads from still exists.
            iTopology6.Dispose();
            iTopology5.Dispose();
            iTopology4.Dispose();
            iTopology3.Dispose();
            iTopology2.Dispose();
            iTopology1.Dispose();
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// Adds a player in the room with a Playlist source and one more, and the other services
        /// given.
        /// </summary>
        private InjectorDevice AddPlayer(string aUdn, string aRoom, string aName, string aSource, string aType, out ServiceProductMock aProduct, Action<InjectorDevice> aServices = null)
        {
            // Set inside the device callback. aProduct is copied only after AddDevice returns, so
            // it holds the mock only if that callback has run by then.
            ServiceProductMock product = null;
            InjectorDevice added = iNetwork.AddDevice(aUdn, device =>
            {
                device.Add<IProxyProduct>(product = new ServiceProductMock(device, aRoom, aName, string.Format(kSources, aSource, aType), "Info Time", "Peldevio", "Model", "P" + aUdn, string.Empty, iLog));
                // Extra services go on the same device, after the product.
                aServices?.Invoke(device);
            });
            aProduct = product;
            return added;
        }

        /// <summary>
        /// Returns null when no room has that name, which is why waits probe with Room(...)?.
        /// before the room exists. Two rooms with one name would throw.
        /// </summary>
        private ITopologyRoom Room(string aName) => iTopology6.Rooms.Values.SingleOrDefault(r => r.Name == aName);

        [Fact]
        public void PlayersComeUpAsRoomsWithTheirSourcesAndStandby()
        {
            AddPlayer("udn-1", "Kitchen", "Main", "Radio", "Radio", out ServiceProductMock kitchen, d => d.Add<IProxyTransport>(new ServiceTransportMock(d, iLog)));
            AddPlayer("udn-2", "Lounge", "Main", "Disc", "Disc", out ServiceProductMock lounge);
            // Waiting on the kitchen's source count as well as the room count keeps the asserts
            // below from reading a room whose sources are not yet filled.
            iNetwork.WaitFor(() => iTopology6.Rooms.Values.Count() == 2 && Room("Kitchen")?.Sources.Value.Count() == 2);

            Assert.Equal(new[] { "Playlist", "Radio" }, iNetwork.Read(() => Room("Kitchen").Sources.Value.Select(s => s.Type).ToArray()));
            // Only the kitchen player was given a transport service, so only its group reports
            // one.
            Assert.True(iNetwork.Read(() => Room("Kitchen").Groups.Value.Single().HasTransport));
            Assert.False(iNetwork.Read(() => Room("Lounge").Groups.Value.Single().HasTransport));
            // Standby reads unknown until it is set.
            Assert.Equal(EStandby.eUnknown, iNetwork.Read(() => Room("Kitchen").Standby.Value));

            iNetwork.Execute(() => Room("Kitchen").SetStandby(true));
            iNetwork.WaitFor(() => Room("Kitchen").Standby.Value == EStandby.eAllInStandby);
            // Standby is kept per room: putting the kitchen in standby leaves the lounge unknown.
            Assert.Equal(EStandby.eUnknown, iNetwork.Read(() => Room("Lounge").Standby.Value));

            // Selecting a source makes it the group's current one.
            iNetwork.Execute(() => Room("Kitchen").Sources.Value.Last().Select());
            // Last() is Radio, the second of the kitchen's two sources.
            iNetwork.WaitFor(() => Room("Kitchen").Groups.Value.Single().GroupSource.Value?.Name == "Radio");
        }

        [Fact]
        public void TwoPlayersInOneRoomFormOneRoomWithTheFeedingOneBelow()
        {
            // The amplifier's "Streamer" input is fed by the player named Streamer.
            AddPlayer("udn-1", "Lounge", "Amp", "Streamer", "Analog", out ServiceProductMock amp);
            // Only the streamer gets a sender service, which the room's root reports below.
            AddPlayer("udn-2", "Lounge", "Streamer", "Radio", "Radio", out ServiceProductMock streamer, d => d.Add<IProxySender>(new ServiceSenderMock(d, iLog)));
            // Two groups but one room, because both players report Lounge.
            iNetwork.WaitFor(() => Room("Lounge")?.Groups.Value.Count() == 2);

            Assert.Single(iNetwork.Read(() => iTopology6.Rooms.Values));
            // The amp is the single root because its second input is named after the player
            // Streamer, which therefore sits below it.
            ITopologyRoot root = iNetwork.Read(() => Room("Lounge").Roots.Value.Single());
            Assert.Equal("Amp", root.Name);
            // The amp contributes only its Playlist, because its Streamer input is replaced by the
            // streamer's Playlist and Radio. That gives three sources where the two players list
            // four.
            Assert.Equal(new[] { "Amp", "Streamer", "Streamer" }, iNetwork.Read(() => Room("Lounge").Sources.Value.Select(s => s.Group.Name).ToArray()));
            Assert.Equal(new[] { "Playlist", "Playlist", "Radio" }, iNetwork.Read(() => Room("Lounge").Sources.Value.Select(s => s.Name).ToArray()));
            // The root reports the sender of the player below it, udn-2, since the amp was given
            // no sender service.
            Assert.Equal("udn-2", iNetwork.Read(() => root.Sender.Value.Device.Udn));
            // Two registrations, matching the two players in the room.
            Assert.Equal(2, iNetwork.Read(() => Room("Lounge").Registrations.Value.Count()));

            // The streamer's radio plays through the amplifier's Streamer input.
            iNetwork.Execute(() => Room("Lounge").Sources.Value.Last().Select());
            iNetwork.WaitFor(() => root.GroupSource.Value?.Name == "Radio");
            // Selecting the streamer's Radio switches the amp, seen in layer 4, to source index 1:
            // its list is Playlist at 0 and Streamer at 1.
            Assert.Equal(1u, iNetwork.Read(() => iTopology4.Groups.Values.Single(g => g.Name.Value == "Amp").SourceIndex.Value));
        }

        [Fact]
        public void RemovingAPlayerRemovesItsRoom()
        {
            InjectorDevice kitchen = AddPlayer("udn-1", "Kitchen", "Main", "Radio", "Radio", out ServiceProductMock product);
            AddPlayer("udn-2", "Lounge", "Main", "Radio", "Radio", out ServiceProductMock lounge);
            iNetwork.WaitFor(() => iTopology6.Rooms.Values.Count() == 2);

            iNetwork.Remove(kitchen);
            // Removal reaches every layer: the room leaves layer 6 and the product leaves layer 1,
            // while the other room stays.
            iNetwork.WaitFor(() => iTopology6.Rooms.Values.Count() == 1);
            Assert.NotNull(iNetwork.Read(() => Room("Lounge")));
            Assert.Empty(iNetwork.Read(() => iTopology1.Products.Values.Where(p => p.Device.Udn == "udn-1")));
        }

        [Fact]
        public void APlayerMovedToAnotherRoomLeavesItsOldRoom()
        {
            AddPlayer("udn-1", "Kitchen", "Main", "Radio", "Radio", out ServiceProductMock product);
            iNetwork.WaitFor(() => Room("Kitchen") != null);

            // The mock's "room" command moves the player to Study. With a single player, the old
            // room has to vanish rather than stay empty.
            iNetwork.Execute(() => product.Execute(new[] { "room", "Study" }));
            iNetwork.WaitFor(() => Room("Study") != null && Room("Kitchen") == null);
            Assert.Single(iNetwork.Read(() => iTopology6.Rooms.Values));
        }

        [Fact]
        public void SenderAndReceiverAreReportedByTheirGroups()
        {
            AddPlayer("udn-1", "Kitchen", "Main", "Radio", "Radio", out ServiceProductMock sender, d => d.Add<IProxySender>(new ServiceSenderMock(d, iLog)));
            AddPlayer("udn-2", "Lounge", "Main", "Songcast", "Receiver", out ServiceProductMock receiver, d => d.Add<IProxyReceiver>(new ServiceReceiverMock(d, iLog)));
            // Waits on layer 4, the higher of the two layers read below.
            iNetwork.WaitFor(() => iTopology4.Groups.Values.Count() == 2);

            ITopology3Group group3 = iNetwork.Read(() => iTopology3.Groups.Values.Single(g => g.Group.Id == "udn-1"));
            // udn-1 has the sender service, so its layer 3 group reports an enabled sender on its
            // own device.
            Assert.True(group3.Sender.Value.Enabled);
            Assert.Equal("udn-1", group3.Sender.Value.Device.Udn);
            ITopology4Group group4 = iNetwork.Read(() => iTopology4.Groups.Values.Single(g => g.Id == "udn-2"));
            // udn-2 has only a receiver. Its sender is present but disabled, and its last source
            // keeps the type Receiver.
            Assert.False(group4.Sender.Value.Enabled);
            Assert.Equal("Receiver", iNetwork.Read(() => group4.Sources.Value.Last().Value.Type));
        }

        [Fact]
        public void TopologyVolkanoPublishesADeviceOnceSubscribed()
        {
            // Filled by the factory with the callbacks TopologyVolkano hands to its
            // InjectorVolkano, so the test can announce and withdraw devices by hand.
            Action<ICpDevice> add = null;
            Action<ICpDevice> remove = null;
            var volkano = new TopologyVolkano(iLog, iThread, iNetwork, new InjectorVolkanoFactory((a, r, l) =>
            {
                add = a;
                remove = r;
                return new InjectorVolkano(a, r, l);
            }));
            try
            {
                // Advertises only the Product service, which GetAttribute reports at version "1".
                var device = new CpDevice("udn-9", "Upnp.Service.av-cyretro-org.Product");
                add(device);
                iNetwork.WaitFor(() => volkano.Devices.Values.Any());
                IVolkanoDevice published = iNetwork.Read(() => volkano.Devices.Values.Single());
                Assert.Equal("udn-9", published.Udn);
                Assert.True(published.IsMain);
                Assert.NotNull(iNetwork.Read(() => published.ProxyProduct));

                remove(device);
                iNetwork.WaitFor(() => !volkano.Devices.Values.Any());
                // Every AddRef taken while the device was published must be matched by a RemoveRef
                // once it is withdrawn.
                Assert.Equal(0, device.References);
            }
            finally
            {
                // Disposed in finally, so a failed assert still releases the volkano.
                volkano.Dispose();
            }
        }

        /// <summary>
        /// A discovered device advertising the services given, at version 1.
        /// </summary>
        private class CpDevice : ICpDevice
        {
            private readonly string iUdn;
            private readonly HashSet<string> iServices;

            public CpDevice(string aUdn, params string[] aServices)
            {
                iUdn = aUdn;
                iServices = new HashSet<string>(aServices);
            }

            /// <summary>
            /// Count of live references, changed only through Interlocked so calls from any thread
            /// keep it exact.
            /// </summary>
            public int References;

            public string Udn() => iUdn;

            public bool GetAttribute(string aKey, out string aValue)
            {
                // An advertised service key gives "1" and true. Any other key gives null and
                // false.
                aValue = iServices.Contains(aKey) ? "1" : null;
                return aValue != null;
            }

            public void AddRef() => System.Threading.Interlocked.Increment(ref References);
            public void RemoveRef() => System.Threading.Interlocked.Decrement(ref References);
        }
    }
}
