/*
 * Drives player updates from network to store. Players announced on a TopologyNetwork reach
 * TopologyVolkano, and UpdatableDeviceWatcher picks out those that support updating.
 * DeviceUpdateManager mirrors them into a Store whose reducer folds in actions and whose
 * middleware hands update actions back to the manager. Tests poll the store from the test thread,
 * while dispatches and disposal run through iThread.Execute. Notices collects shown notifications
 * so a test can block until one of a given priority arrives. The room-name test builds its own
 * device and topology over service mocks to reach ConfigurableDeviceWatcher instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Common.Configuration.DeviceUpdates;
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Notifications;
using CyreTro.Net.ControlPoint;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using lorbeTor.Topology.Configuration;
using meldaTo;
using Redux;
using teldaBex.DeviceConfiguration;
using teldaBex.DeviceUpdates;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// Player updates as the application joins them: stand-in players announced to the Volkano
    /// topology, UpdatableDeviceWatcher, DeviceUpdateManager mirroring them into a store with the
    /// DeviceUpdateReducer and DeviceUpdateMiddleware; and the device configuration over mocks.
    /// </summary>
    [Collection("Players")]
    public class DeviceUpdateTests : IDisposable
    {
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;
        private readonly TopologyVolkano iVolkano;
        private readonly UpdatableDeviceWatcher iWatcher;
        private readonly Store<DeviceUpdateState> iStore;
        private readonly DeviceUpdateManager iManager;
        private readonly Notices iNotices = new Notices();
        private readonly List<StandInPlayer> iPlayers = new List<StandInPlayer>();

        public DeviceUpdateTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iVolkano = new TopologyVolkano(iLog, iThread, iNetwork, new InjectorVolkanoFactory((a, r, l) => new InjectorVolkano(a, r, l)));
            iWatcher = new UpdatableDeviceWatcher(iLog, iThread, iVolkano);
            // The middleware takes a lambda rather than iManager itself because the manager is
            // created after the store and needs the store, so the field is only read when an
            // action is dispatched, by which time it is set.
            iStore = new Store<DeviceUpdateState>(new DeviceUpdateReducer(iLog).Reduce, new DeviceUpdateState(),
                new DeviceUpdateMiddleware<DeviceUpdateState>(() => iManager, iLog).Dispatch);
            iManager = new DeviceUpdateManager(iWatcher, iThread, iLog, iStore, new Texts(), iNotices, null);
        }

        public void Dispose()
        {
            // Players are withdrawn first so they leave the network while it still runs. The
            // manager is disposed on the watchable thread, then the layers go in reverse order of
            // construction, with the thread last because the earlier steps run on it.
            iPlayers.ForEach(p => p.Withdraw());
            iThread.Execute(iManager.Dispose);
            iVolkano.Dispose();
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// Builds a player whose UDN and product id derive from the MAC address, so "00:01" gives
        /// "udn-00:01" and "P-00:01", and adds it to iPlayers so Dispose withdraws it. A null
        /// aUpdate offers no new firmware, and aFails makes the update end in failure.
        /// </summary>
        private StandInPlayer Announce(string aMacAddress, string aUpdate, bool aFails = false)
        {
            var player = new StandInPlayer("udn-" + aMacAddress, aMacAddress) { ProductId = "P-" + aMacAddress, AvailableUpdate = aUpdate, UpdateFails = aFails, Room = "Kitchen" };
            player.Attributes["Upnp.Service.peldevio-co-uk.Volkano"] = "1";
            player.Attributes["Upnp.Service.av-cyretro-org.Product"] = "1";
            player.Attributes["Upnp.Service.peldevio-co-uk.Update"] = "2";
            iPlayers.Add(player);
            player.Announce();
            return player;
        }

        /// <summary>
        /// Polls up to 1000 times with 10 ms sleeps, about ten seconds in all, and returns the
        /// first state that both exists and meets the condition. A null state only means the store
        /// has no entry for that MAC yet, so polling goes on.
        /// </summary>
        private DeviceState WaitForDevice(string aMacAddress, Func<DeviceState, bool> aCondition)
        {
            for (int i = 0; i < 1000; i++)
            {
                DeviceState device = iStore.GetState().GetStateForDevice(aMacAddress);
                if (device != null && aCondition(device))
                {
                    return device;
                }
                Thread.Sleep(10);
            }
            throw new TimeoutException(aMacAddress);
        }

        private List<EUpdateWorkerStatus> Update(string aMacAddress)
        {
            // Dispatching before the device is updatable would find nothing to update, so this
            // waits for the store to show both update support and an available update.
            WaitForDevice(aMacAddress, d => d.SupportsUpdating && d.IsUpdateAvailable());
            var seen = new List<EUpdateWorkerStatus>();
            // The subscription is taken before the dispatch, so every state from the first change
            // on is recorded. The lock is needed because store callbacks and the test's later read
            // may run on different threads, and callers must also lock the returned list, which
            // keeps growing.
            iStore.Subscribe(s => { lock (seen) seen.Add(s.GetStateForDevice(aMacAddress).UpdateWorkerStatus); });
            iThread.Execute(() => iStore.Dispatch(new UpdatableDevicePerformUpdate(new[] { aMacAddress })));
            return seen;
        }

        [Fact]
        public void AnnouncedPlayerWithAnUpdateIsUpdatable()
        {
            Announce("00:01", "2.0");

            // Checks the watcher's own view first, so a failure here points at discovery rather
            // than at the store.
            iNetwork.WaitFor(() => iWatcher.Devices.Values.Any(d => d.SupportsUpdating.Value && d.UpdateCheckStatus.Value == EUpdateCheckStatus.UpdateAvailable));
            IUpdatableDevice device = iNetwork.Read(() => iWatcher.Devices.Values.Single());
            Assert.Equal(("00:01", "P-00:01", "2.0"), (device.MacAddress, device.ProductId, iNetwork.Read(() => device.UpdateInformation.Value.NewFirmwareVersion)));
            // Waiting for the room name makes sure product information has reached the store
            // before the current firmware version "1.0" is read from it.
            DeviceState state = WaitForDevice("00:01", d => d.ProductInformation.RoomName == "Kitchen");
            Assert.Equal(("2.0", "1.0"), (state.PendingUpdateState.NewFirmwareVersion, state.ProductInformation.CurrentFirmwareVersion));
        }

        [Fact]
        public void UpdateActionRunsTheUpdateToSuccessWithTheNewVersion()
        {
            Announce("00:02", "2.0");

            List<EUpdateWorkerStatus> seen = Update("00:02");

            DeviceState state = WaitForDevice("00:02", d => d.UpdateWorkerStatus == EUpdateWorkerStatus.Success && d.ProductInformation.CurrentFirmwareVersion == "2.0");
            lock (seen)
            {
                // Every store change appends an entry, not only status changes, so Distinct
                // collapses the repeats while still requiring the order Idle, Updating, Success.
                Assert.Equal(new[] { EUpdateWorkerStatus.Idle, EUpdateWorkerStatus.Updating, EUpdateWorkerStatus.Success }, seen.Distinct());
            }
            Assert.Equal(EUpdateCheckStatus.NoUpdates, WaitForDevice("00:02", d => d.UpdateCheckStatus != EUpdateCheckStatus.UpdateAvailable).UpdateCheckStatus);
            // Texts returns the default text, so the notice reads "Updated" followed by the
            // product id.
            Assert.Equal("Updated P-00:02", iNotices.Wait(ENotificationPriority.Info).Message);
        }

        [Fact]
        public void FailedUpdateEndsFailedWithItsNotice()
        {
            Announce("00:03", "2.0", true);

            Update("00:03");

            DeviceState state = WaitForDevice("00:03", d => d.UpdateWorkerStatus == EUpdateWorkerStatus.Failed);
            Assert.Equal("Failed to update P-00:03", iNotices.Wait(ENotificationPriority.Error).Message);
            // A failed update leaves the offer in place and the firmware unchanged.
            Assert.True(state.IsUpdateAvailable());
            Assert.Equal("1.0", state.ProductInformation.CurrentFirmwareVersion);
        }

        [Fact]
        public void PlayerBackInItsFallbackImageKeepsItsOneEntry()
        {
            StandInPlayer main = Announce("00:04", null);
            WaitForDevice("00:04", d => d.IsAvailable && d.ProductInformation.RoomName == "Kitchen");

            // Withdrawal is expected to mark the entry unavailable rather than drop it, which is
            // what lets the fallback join the same entry.
            main.Withdraw();
            WaitForDevice("00:04", d => !d.IsAvailable);
            // The fallback has a new UDN but the same MAC and carries only the Volkano attribute,
            // with no Product service. The test expects it to report the MAC address as its room
            // name.
            var fallback = new StandInPlayer("udn-fallback", "00:04");
            fallback.Attributes["Upnp.Service.peldevio-co-uk.Volkano"] = "1";
            iPlayers.Add(fallback);
            fallback.Announce();

            WaitForDevice("00:04", d => d.IsAvailable && d.ProductInformation.RoomName == "00:04");
            // The store is keyed by MAC, so it should still hold exactly one device, and that
            // entry keeps the main image's UDN.
            Assert.Equal("udn-00:04", Assert.Single(iStore.GetState().Devices).Value.ProductInformation.Udn);
        }

        [Fact]
        public void RoomNameChangeReachesTheConfigAppService()
        {
            var device = new InjectorDevice(iNetwork, "udn-c", string.Empty);
            ServiceConfigAppMock config = null;
            // A bare topology lets the test add the device directly, without network discovery.
            var topology = new Topology(iThread);
            iNetwork.Execute(() =>
            {
                device.Add<IProxyVolkano>(new ServiceVolkanoMock(device, "00:05", "P5", "1.0", iLog));
                device.Add<IProxyProduct>(new ServiceProductMock(device, "Kitchen", "Main", "<SourceList/>", "", "Maker", "Model", "P5", "", iLog));
                // The config mock describes ProductRoom as a string of 1 to 20 characters, and the
                // wait below checks that this maximum of 20 comes through.
                device.Add<IProxyConfigApp>(config = new ServiceConfigAppMock(device, "[{\"key\":\"ProductRoom\",\"type\":\"string\",\"meta\":{\"min_len\":1,\"max_len\":20}}]", iLog));
                var volkano = new VolkanoDevice(new Device(device), true, true, false, false, true, false, false);
                // The device joins the topology only after its subscriptions complete, and the add
                // is scheduled on the network so the list changes there.
                volkano.SubscriptionTask.ContinueWith(t => iNetwork.Schedule(() => topology.List.Add(volkano)));
            });
            var watcher = new ConfigurableDeviceWatcher(iLog, iThread, topology, new string[0]);
            // Waiting for both the bounds and the empty starting value ensures the config service
            // has been read before the name is set.
            iNetwork.WaitFor(() => watcher.Devices.Values.Any(d => d.RoomName.LengthBounds.Value.MaxLength == 20 && d.RoomName.CurrentValue.Value == ""));
            IConfigurableDevice configurable = iNetwork.Read(() => watcher.Devices.Values.Single());

            // SetRoomName returns a task, and the test allows it ten seconds.
            Assert.True(configurable.SetRoomName("Den").Wait(10000));

            // The value must be written through to the config service, and is then read back into
            // the watcher's view.
            Assert.Equal("Den", config.GetValue("ProductRoom").Result);
            iNetwork.WaitFor(() => configurable.RoomName.CurrentValue.Value == "Den");
            iThread.Execute(watcher.Dispose);
        }

        /// <summary>
        /// A minimal ITopologyVolkano whose Devices is the list the test fills. Its injector and
        /// Dispose methods do nothing.
        /// </summary>
        private class Topology : ITopologyVolkano
        {
            public Topology(IWatchableThread aThread) => List = new WatchableUnordered<IVolkanoDevice>(aThread);
            public WatchableUnordered<IVolkanoDevice> List { get; }
            public IWatchableUnordered<IVolkanoDevice> Devices => List;
            public void EnableInjectors() { }
            public void DisableInjectors() { }
            public void Dispose() { }
        }

        private class Texts : ILocalisedTextProvider
        {
            /// <summary>
            /// Always returns the default, which keeps notice texts predictable, for example
            /// "Failed to update P-00:03".
            /// </summary>
            public string Text(string aKey, string aDefault) => aDefault;
            public string Language => "en";
        }

        /// <summary>
        /// Records every shown notification under a lock and wakes any waiter. Updates and
        /// dismissals are ignored.
        /// </summary>
        private class Notices : INotificationManager
        {
            private readonly List<INotification> iShown = new List<INotification>();

            public void ShowNotification(INotification notification)
            {
                lock (iShown)
                {
                    iShown.Add(notification);
                    Monitor.PulseAll(iShown);
                }
            }

            public void UpdateNotification(INotification updatedNotification) { }
            public void DismissNotification(uint notificationId) { }

            public INotification Wait(ENotificationPriority aPriority)
            {
                lock (iShown)
                {
                    // The loop is needed because a pulse may come from a notification of another
                    // priority. Each wait allows ten seconds and fails the test on timeout.
                    while (!iShown.Any(n => n.Priority == aPriority))
                    {
                        Assert.True(Monitor.Wait(iShown, 10000));
                    }
                    // Single demands exactly one notification of that priority, so a second one
                    // fails the test.
                    return iShown.Single(n => n.Priority == aPriority);
                }
            }
        }
    }
}
