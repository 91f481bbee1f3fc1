/*
 * Builds a StandardHouse through TopologyNetwork.CreateHouse and keeps the layers it creates, then
 * adds mock players whose services the tests drive with space-separated word commands. Tests wait
 * on the house's watchable values with iNetwork.WaitFor and read or act on them through
 * iNetwork.Read and Execute, so house state is touched through the network rather than directly
 * from the test thread. Controllers, watchers and zone lists a test creates are disposed through
 * Execute at its end, and Dispose tears down the house before the layers beneath it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The house over the topology layers, as the model builds it, with mock players: rooms,
    /// standby, volume, transport, the playlist writer and grouping.
    /// </summary>
    public class HouseTests : IDisposable
    {
        /// <summary>
        /// Two sources in order: index 0 is Playlist and index 1 is Receiver. The receiver test
        /// selects index 1 with "source 1".
        /// </summary>
        private const string kSources = "<SourceList><Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source>"
            + "<Source><Name>Songcast</Name><Type>Receiver</Type><Visible>true</Visible><SystemName>Songcast</SystemName></Source></SourceList>";

        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;
        /// <summary>
        /// Filled by CreateHouse and disposed after the house, which sits on these layers.
        /// </summary>
        private readonly List<IDisposable> iLayers = new List<IDisposable>();
        private readonly StandardHouse iHouse;

        public HouseTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iHouse = iNetwork.CreateHouse(iLayers, iLog);
        }

        public void Dispose()
        {
            iHouse.Dispose();
            iLayers.ForEach(l => l.Dispose());
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// A player in aRoom with Playlist and Receiver sources and the services they play through.
        /// </summary>
        private InjectorDevice AddPlayer(string aUdn, string aRoom, Dictionary<string, IMockable> aMocks = null)
        {
            // The product mock gets the room, kSources and a product id of "P" plus the UDN, such
            // as "Pudn-1".
            return iNetwork.AddDevice(aUdn, device =>
            {
                var services = new Dictionary<string, IMockable>
                {
                    ["volume"] = Add<IProxyVolume>(device, new ServiceVolumeMock(device, iLog)),
                    ["playlist"] = Add<IProxyPlaylist>(device, new ServicePlaylistMock(device, iLog)),
                    ["sender"] = Add<IProxySender>(device, new ServiceSenderMock(device, iLog)),
                    ["receiver"] = Add<IProxyReceiver>(device, new ServiceReceiverMock(device, iLog)),
                    ["product"] = Add<IProxyProduct>(device, new ServiceProductMock(device, aRoom, "Main", kSources, "Info Time", "Peldevio", "Model", "P" + aUdn, string.Empty, iLog)),
                    ["info"] = Add<IProxyInfo>(device, new ServiceInfoMock(device, iLog)),
                };
                foreach (var entry in services)
                {
                    // With no dictionary the mocks are simply not exposed. Dictionary.Add throws
                    // on a repeated key, so each player needs its own dictionary.
                    aMocks?.Add(entry.Key, entry.Value);
                }
            });
        }

        /// <summary>
        /// Returns the service so the dictionary initializer can both register it on the device and
        /// keep it for later commands.
        /// </summary>
        private static IMockable Add<T>(InjectorDevice aDevice, Service aService) where T : IProxy
        {
            aDevice.Add<T>(aService);
            return aService;
        }

        /// <summary>
        /// Returns null until the room appears, which the waits rely on, and throws if two
        /// available rooms share the name.
        /// </summary>
        private IStandardRoom Room(string aName) => iHouse.RoomsAvailable.Values.SingleOrDefault(r => r.Name == aName);

        private void Words(IMockable aMock, string aWords) => iNetwork.Execute(() => aMock.Execute(aWords.Split(' ')));

        [Fact]
        public void RoomsComeOrderedByNameAndGoWithTheirPlayers()
        {
            InjectorDevice study = AddPlayer("udn-1", "Study");
            AddPlayer("udn-2", "Kitchen");
            iNetwork.WaitFor(() => iHouse.Rooms.Values.Count() == 2);
            // Study was added first, but the rooms come back sorted by name, with one registration
            // per player.
            Assert.Equal(new[] { "Kitchen", "Study" }, iNetwork.Read(() => iHouse.Rooms.Values.Select(r => r.Name).ToArray()));
            Assert.Equal(2, iNetwork.Read(() => iHouse.Registrations.Value.Count()));

            iNetwork.Remove(study);
            // Removing a player must take its room out of both Rooms and RoomsAvailable.
            iNetwork.WaitFor(() => iHouse.Rooms.Values.Count() == 1 && iHouse.RoomsAvailable.Values.Count() == 1);
            Assert.Equal("Kitchen", iNetwork.Read(() => iHouse.Rooms.Values.Single().Name));
        }

        [Fact]
        public void StandbyGoesOnAndOff()
        {
            AddPlayer("udn-1", "Kitchen");
            iNetwork.WaitFor(() => Room("Kitchen") != null);

            iNetwork.Execute(() => Room("Kitchen").SetStandby(true));
            iNetwork.WaitFor(() => Room("Kitchen").Standby.Value == EStandby.eAllInStandby);
            iNetwork.Execute(() => Room("Kitchen").SetStandby(false));
            // Leaving standby is expected to read eUnknown rather than a definite not-in-standby
            // value.
            iNetwork.WaitFor(() => Room("Kitchen").Standby.Value == EStandby.eUnknown);
        }

        [Fact]
        public void TheVolumeControllerStepsAndMutesTheRoom()
        {
            var mocks = new Dictionary<string, IMockable>();
            AddPlayer("udn-1", "Kitchen", mocks);
            // The volume limit is set before the room's controller is created.
            Words(mocks["volume"], "volumelimit 10");
            iNetwork.WaitFor(() => Room("Kitchen") != null);
            IVolumeController volume = iNetwork.Read(() => Room("Kitchen").CreateVolumeController());
            iNetwork.WaitFor(() => volume.HasVolume.Value);

            iNetwork.Execute(() => { volume.VolumeInc(); volume.VolumeInc(); volume.VolumeDec(); volume.SetMute(true); });
            // Two steps up and one down leave a net single step, so the test expects volume 1
            // together with mute.
            iNetwork.WaitFor(() => volume.Volume.Value == 1 && volume.Mute.Value);
            iNetwork.Execute(() => volume.Dispose());
        }

        [Fact]
        public void TheControllerPlaysPausesAndSkipsOnThePlaylist()
        {
            var mocks = new Dictionary<string, IMockable>();
            AddPlayer("udn-1", "Kitchen", mocks);
            // Two tracks are queued so that CanNext and the next-track info become meaningful once
            // a source is known.
            Words(mocks["playlist"], "insert http://a/1 One");
            Words(mocks["playlist"], "insert http://a/2 Two");
            iNetwork.WaitFor(() => Room("Kitchen")?.Source.Value != null);
            IStandardRoomController controller = iNetwork.Read(() => Room("Kitchen").CreateController());
            IStandardRoomInfo info = iNetwork.Read(() => Room("Kitchen").CreateInfoController());
            iNetwork.WaitFor(() => controller.Active.Value && controller.HasSourceControl.Value && controller.CanNext.Value);

            iNetwork.Execute(() => controller.Play());
            iNetwork.WaitFor(() => controller.TransportState.Value == "Playing" && controller.HasInfoNext.Value);
            // While "One" plays, the next-track info carries the second track's title.
            Assert.Equal("Two", iNetwork.Read(() => controller.InfoNext.Value.Metadata[iNetwork.TagManager.Audio.Title].Value));
            Assert.Equal("Playlist", iNetwork.Read(() => info.Channel.Value.Type));
            iNetwork.Execute(() => controller.Pause());
            iNetwork.WaitFor(() => controller.TransportState.Value == "Paused");
            iNetwork.Execute(() => controller.Next());
            // Next moves to "Two" and playback resumes. No track follows it, so HasInfoNext must
            // turn false.
            iNetwork.WaitFor(() => controller.TransportState.Value == "Playing" && !controller.HasInfoNext.Value);
            iNetwork.Execute(() => { controller.Dispose(); info.Dispose(); });
        }

        [Fact]
        public void TheReceiverOffersNoPauseOrSeekWhenItsTrackHasALength()
        {
            var mocks = new Dictionary<string, IMockable>();
            AddPlayer("udn-1", "Kitchen", mocks);
            iNetwork.WaitFor(() => Room("Kitchen")?.Source.Value != null);
            // Selects index 1 of kSources, the Receiver.
            Words(mocks["product"], "source 1");
            iNetwork.WaitFor(() => Room("Kitchen").Source.Value.Type == "Receiver");
            IStandardRoomController controller = iNetwork.Read(() => Room("Kitchen").CreateController());
            IStandardRoomInfo info = iNetwork.Read(() => Room("Kitchen").CreateInfoController());
            iNetwork.WaitFor(() => controller.Active.Value && controller.HasSourceControl.Value);

            // The first value is the track duration, 200, which the wait below checks.
            Words(mocks["info"], "details 200 1411 16 44100 true FLAC");
            iNetwork.WaitFor(() => info.Details.Value.Duration == 200);
            // On the receiver, a track with a known length must still offer neither pause nor
            // seek.
            Assert.False(iNetwork.Read(() => controller.CanPause.Value || controller.CanSeek.Value));
            iNetwork.Execute(() => { controller.Dispose(); info.Dispose(); });
        }

        [Fact]
        public void ThePlaylistWriterInsertsTracksThatTheQueueLists()
        {
            AddPlayer("udn-1", "Kitchen");
            iNetwork.WaitFor(() => Room("Kitchen") != null);
            StandardRoomWatcherMusic music = iNetwork.Read(() => new StandardRoomWatcherMusic(Room("Kitchen"), iLog));
            iNetwork.WaitFor(() => music.Enabled.Value);

            ITagManager tags = iNetwork.TagManager;
            // Select is lazy, so the datums are built only when PlayLater enumerates them.
            var datums = new[] { "One", "Two" }.Select(t =>
            {
                var datum = new MediaDatum(null);
                datum.Add(tags.Audio.Title, t);
                datum.Add(tags.Audio.Uri, "http://a/" + t);
                return datum;
            });
            IStandardPlaylistWriter writer = iNetwork.Read(() => music.PlaylistWriter);
            // PlayLater returns a task, and the test allows it ten seconds to complete.
            Assert.True(writer.PlayLater(datums).Wait(10000));

            iNetwork.WaitFor(() => music.Snapshot.Value.Total == 2);
            var titles = new List<string>();
            // Reads entries 0 and 1 of the snapshot, and the callback collects their titles, which
            // must keep the order they were queued in.
            iNetwork.Execute(() => music.Snapshot.Value.Read(0, 2, CancellationToken.None, f => titles.AddRange(f.Data.Select(p => p[tags.Audio.Title].Value))));
            Assert.Equal(new[] { "One", "Two" }, titles);
            iNetwork.Execute(() => music.Dispose());
        }

        [Fact]
        public void AListenerRoomGroupsWithASenderRoomAndLeavesIt()
        {
            AddPlayer("udn-1", "Kitchen");
            AddPlayer("udn-2", "Lounge");
            // Both rooms must be able to group, Kitchen as a sender and Lounge as a receiver,
            // before the zone list is built.
            iNetwork.WaitFor(() => Room("Kitchen")?.ZoneSender.Value.CanAddListeners.Value == true && Room("Lounge")?.ZoneReceiver.Value.Enabled == true);
            ZoneList zones = iNetwork.Read(() => new ZoneList(iNetwork, Room("Kitchen"), iHouse.RoomsAvailable));
            // Before grouping, Kitchen's zone list offers only Lounge, the other room.
            iNetwork.WaitFor(() => zones.Values.Select(r => r.Name).SequenceEqual(new[] { "Lounge" }));

            iNetwork.Execute(() => Room("Lounge").GroupWith(Room("Kitchen")));
            // The sender's listeners, the zone list and the house follow the receiver each in turn.
            iNetwork.WaitFor(() => Room("Kitchen").ZoneSender.Value.Listeners.Values.SingleOrDefault() == Room("Lounge")
                && !zones.Values.Any() && iHouse.HasMultiroom.Value
                && Room("Lounge").ZoneReceiver.Value.ZoneSender?.Room.Name == "Kitchen");

            iNetwork.Execute(() => Room("Lounge").UnGroup());
            // Ungrouping must clear the sender's listeners, put Lounge back in the zone list and
            // leave the receiver with no sender.
            iNetwork.WaitFor(() => !Room("Kitchen").ZoneSender.Value.HasListeners.Value && zones.Values.Count() == 1
                && Room("Lounge").ZoneReceiver.Value.ZoneSender == null);
            iNetwork.Execute(() => zones.Dispose());
        }
    }
}
