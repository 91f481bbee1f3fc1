/*
 * Drives the mock network with text scripts through a MockableScriptRunner and checks the rooms,
 * sources, standby and volume the house then shows. The constructor builds a TopologyNetwork on a
 * test thread and a house over it, whose layers are collected in iLayers. It then registers an
 * InjectorMock under the name "network", whose add and remove callbacks keep iDevices in step with
 * the network. Run gives the runner Wait as its settle step, and Wait loops until Settled holds
 * twice running. Assertions read house state through the network's Read and WaitFor, and Dispose
 * tears everything down in reverse order of construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// Mocking scripts run against the mock network as the mocking server runs them, with the
    /// house over the topology layers.
    /// </summary>
    public class MockNetworkTests : IDisposable
    {
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;
        /// <summary>
        /// Filled by CreateHouse; each layer is disposed after the house and before the network.
        /// </summary>
        private readonly List<IDisposable> iLayers = new List<IDisposable>();
        private readonly StandardHouse iHouse;
        /// <summary>
        /// Devices the scripts have added and not yet removed; Settled asks each of them to wait.
        /// </summary>
        private readonly List<IInjectorDevice> iDevices = new List<IInjectorDevice>();
        private readonly Mockable iMockable = new Mockable();

        public MockNetworkTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iHouse = iNetwork.CreateHouse(iLayers, iLog);
            // Scripts address this mock by their first word, "network". The two callbacks mirror
            // every add and remove into both iDevices and the network, so Settled polls exactly
            // the devices the network holds.
            iMockable.Add("network", new InjectorMock(iNetwork, null, d =>
            {
                iDevices.Add(d);
                iNetwork.Add(d);
            }, d =>
            {
                iDevices.Remove(d);
                iNetwork.Remove(d);
            }, iLog));
        }

        public void Dispose()
        {
            iHouse.Dispose();
            iLayers.ForEach(l => l.Dispose());
            iNetwork.Dispose();
            iThread.Dispose();
        }

        private void Run(string aScript)
        {
            new MockableScriptRunner().Run(Wait, new StringReader(aScript), iMockable);
        }

        /// <summary>
        /// As the mocking server waits: until the devices have no work in hand twice running.
        /// </summary>
        private void Wait()
        {
            // Work finished in one pass can start more work, so a single settled pass is not
            // enough. When the first Settled is false, the second is not called and the loop goes
            // round again; the loop never sleeps.
            while (!Settled() || !Settled())
            {
            }
        }

        private bool Settled()
        {
            iNetwork.Execute(() => { });
            // d.Wait() sits before &&, so every device is asked even after one has answered false.
            // The result is true only when all answer true, and true when there are no devices.
            return iDevices.Aggregate(true, (settled, d) => d.Wait() && settled);
        }

        /// <summary>
        /// Searches RoomsAvailable rather than Rooms and gives null when no room has the name;
        /// SingleOrDefault throws if two rooms share a name.
        /// </summary>
        private IStandardRoom Room(string aName) => iHouse.RoomsAvailable.Values.SingleOrDefault(r => r.Name == aName);

        [Fact]
        public void TheExampleScriptAddsTwoRoomsWithTheirSourcesAndStandby()
        {
            Run(BootedCore.kScript);

            // Polls until both rooms exist and the lounge shows the standby and source set by the
            // script. The kitchen's standby is still eUnknown, as the last assertion checks.
            iNetwork.WaitFor(() => iHouse.Rooms.Values.Count() == 2 && Room("Lounge").Standby.Value == EStandby.eAllInStandby && Room("Lounge").Source.Value?.Name == "Radio");
            // The assertion is ordered: Kitchen must come before Lounge.
            Assert.Equal(new[] { "Kitchen", "Lounge" }, iNetwork.Read(() => iHouse.Rooms.Values.Select(r => r.Name).ToArray()));
            Assert.All(new[] { "Kitchen", "Lounge" }, r => Assert.Equal(new[] { "Playlist", "Radio" }, iNetwork.Read(() => Room(r).Sources.Value.Select(s => s.Name).ToArray())));
            Assert.Equal(EStandby.eUnknown, iNetwork.Read(() => Room("Kitchen").Standby.Value));
        }

        [Fact]
        public void ALaterScriptSetsARoomsVolume()
        {
            Run(BootedCore.kScript);
            iNetwork.WaitFor(() => Room("Kitchen") != null);
            IVolumeController volume = iNetwork.Read(() => Room("Kitchen").CreateVolumeController());
            iNetwork.WaitFor(() => volume.HasVolume.Value);

            // A second script against the same mock addresses a device added by the first, and the
            // volume controller created earlier sees the new value.
            Run("network kitchen-1 volume volume 40");
            iNetwork.WaitFor(() => volume.Volume.Value == 40);
            // The controller is created and disposed through network calls, like every other house
            // read in these tests.
            iNetwork.Execute(() => volume.Dispose());
        }

        [Fact]
        public void RemoveTakesTheRoomAway()
        {
            Run(BootedCore.kScript);
            iNetwork.WaitFor(() => iHouse.Rooms.Values.Count() == 2);

            Run("network remove lounge-1");
            // Removing the device drops its room from RoomsAvailable, after which Room("Lounge")
            // gives null.
            iNetwork.WaitFor(() => iHouse.RoomsAvailable.Values.Count() == 1);
            Assert.Null(iNetwork.Read(() => Room("Lounge")));
        }

        [Fact]
        public void TheHeartbeatSucceedsAndUnknownNamesFail()
        {
            // A heartbeat script, "empty" and a blank line, must finish without the runner calling
            // its wait step; the throwing wait would fail the test if it were called.
            new MockableScriptRunner().Run(() => throw new InvalidOperationException("no wait expected"), new StringReader("empty\n\n"), iMockable);

            // The error message repeats the failing script line and names the unknown mockable. An
            // unknown device under a known mockable fails with a message of its own.
            Exception target = Assert.ThrowsAny<Exception>(() => Run("nowhere standby true"));
            Assert.Contains("nowhere standby true", target.Message);
            Assert.Contains("No mockable named nowhere", target.Message);
            Exception device = Assert.ThrowsAny<Exception>(() => Run("network ghost-1 volume volume 40"));
            Assert.Contains("No device ghost-1", device.Message);
        }
    }
}
