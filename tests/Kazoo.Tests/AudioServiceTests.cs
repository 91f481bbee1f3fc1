/*
 * Drives each player audio service on its own. Every test puts one mock service on a single device
 * in a TopologyNetwork and asks the network for a proxy onto it. State is then changed either
 * through the proxy's task-returning actions or by sending space-separated command words straight
 * to the mock. Watchable values are read only inside the network's Execute or Read, so they are
 * read on the network thread. Done and Failure wait up to ten seconds on a proxy task and either
 * require it to succeed or hand back the exception it failed with. Dispose tears down the network
 * before the thread it runs on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The players' audio services, each a mock on a device, driven through the proxy the device
    /// hands out as the rooms do, and through their mock words.
    /// </summary>
    public class AudioServiceTests : IDisposable
    {
        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;

        public AudioServiceTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
        }

        public void Dispose()
        {
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// A device holding the mock the factory makes, and a proxy onto it.
        /// </summary>
        private T Create<T, TService>(Func<InjectorDevice, TService> aService, out TService aMock) where T : IProxy where TService : Service
        {
            // The factory is called inside AddDevice's callback, so the mock is captured in this
            // local. It is handed out through the out parameter on the assumption that the
            // callback has run by the time AddDevice returns.
            TService service = null;
            iNetwork.AddDevice("udn-1", d => d.Add<T>(service = aService(d)));
            aMock = service;
            // CreateProxy takes no device id, which is why each test adds exactly one device.
            return iNetwork.CreateProxy<T>();
        }

        private void Words(Service aService, string aWords)
        {
            // The words are split on single spaces, so a multi-word title such as Radio B reaches
            // the mock as separate words after the slot and URL. The mock's Execute runs on the
            // network thread.
            iNetwork.Execute(() => aService.Execute(aWords.Split(' ')));
        }

        private TValue Read<TValue>(Func<TValue> aRead) => iNetwork.Read(aRead);

        private static void Done(Task aTask)
        {
            // Task.Wait with a timeout returns false instead of throwing when the task hangs, so
            // this assertion is what fails a stuck action.
            Assert.True(aTask.Wait(10000));
        }

        private static Exception Failure(Task aTask)
        {
            // Wait on a faulted task throws AggregateException. Its inner exception is the one the
            // service raised, and the tests check its type.
            Assert.Throws<AggregateException>(() => aTask.Wait(10000));
            return aTask.Exception.InnerException;
        }

        /// <summary>
        /// The titles and playing flags of the snapshot's entries, in order.
        /// </summary>
        private List<string> Entries(IWatchable<IWatchableSnapshot<IMediaPreset>> aSnapshot)
        {
            var entries = new List<string>();
            iNetwork.Execute(() =>
            {
                IWatchableSnapshot<IMediaPreset> snapshot = aSnapshot.Value;
                // Reads every entry from 0 to Total and appends a star to the title of the playing
                // entry. For example, "A*" means A is the current track.
                snapshot.Read(0, snapshot.Total, CancellationToken.None, f => entries.AddRange(
                    f.Data.Select(p => p[iNetwork.TagManager.Audio.Title].Value + (p.Playing ? "*" : ""))));
            });
            return entries;
        }

        private IMediaMetadata Titled(string aTitle)
        {
            var metadata = new MediaMetadata();
            metadata.Add(iNetwork.TagManager.Audio.Title, aTitle);
            return metadata;
        }

        [Fact]
        public void VolumeStepsUpToTheLimitAndMutes()
        {
            IProxyVolume proxy = Create<IProxyVolume, ServiceVolumeMock>(d => new ServiceVolumeMock(d, iLog), out var mock);
            // With a limit of 2, all three VolumeInc calls succeed, yet the volume ends at 2.
            // Increments past the limit therefore stop rather than fail.
            Words(mock, "volumelimit 2");

            Done(proxy.VolumeInc());
            Done(proxy.VolumeInc());
            Done(proxy.VolumeInc());
            Done(proxy.SetMute(true));

            Assert.Equal(2u, Read(() => proxy.Volume.Value));
            Assert.True(Read(() => proxy.Mute.Value));
        }

        [Fact]
        public void TransportPlaysPausesAndSeeksOnlyWithinTheTrack()
        {
            IProxyTransport proxy = Create<IProxyTransport, ServiceTransportMock>(d => new ServiceTransportMock(d, iLog), out var mock);
            // The track is 200 seconds long. An absolute seek to 150 succeeds, but a relative seek
            // of 60 from there would reach 210, past the end, so it fails with
            // ArgumentOutOfRangeException.
            Words(mock, "track 200");

            Done(proxy.Play());
            Assert.Equal("Playing", Read(() => proxy.TransportState.Value));
            Done(proxy.Pause());
            Assert.Equal("Paused", Read(() => proxy.TransportState.Value));

            Done(proxy.SeekSecondAbsolute(150));
            Assert.IsType<ArgumentOutOfRangeException>(Failure(proxy.SeekSecondRelative(60)));
        }

        [Fact]
        public void PlaylistInsertsMovesAndDeletesTracksAndRefusesWhenFull()
        {
            IProxyPlaylist proxy = Create<IProxyPlaylist, ServicePlaylistMock>(d => new ServicePlaylistMock(d, iLog), out var mock);
            // There is room for three tracks, so the fourth InsertEnd fails with
            // PlaylistFullException while the first three succeed.
            Words(mock, "tracksmax 3");
            Task<IMediaPresetIdentifier> a = proxy.InsertEnd("uri-a", Titled("A"));
            Task<IMediaPresetIdentifier> b = proxy.InsertEnd("uri-b", Titled("B"));
            Task<IMediaPresetIdentifier> c = proxy.InsertEnd("uri-c", Titled("C"));
            Assert.IsType<PlaylistFullException>(Failure(proxy.InsertEnd("uri-d", Titled("D"))));

            // A move is a delete and an insert, as the playlist writer does it.
            Done(proxy.Delete(c.Result));
            // Insert with a null position puts C at the front. Once B is deleted, the order is C
            // then A, as the later assertion expects.
            Done(proxy.Insert(null, "uri-c", Titled("C")));
            Done(proxy.Delete(b.Result));
            Done(proxy.SeekId(a.Result));

            // SeekId made A current, and A is the last of two entries. So InfoCurrentIndex is 1
            // and InfoNext is disabled, because there is no following track.
            Assert.Equal(new[] { "C", "A*" }, Entries(proxy.Snapshot));
            Assert.Equal(1, Read(() => proxy.InfoCurrentIndex.Value));
            Assert.False(Read(() => proxy.InfoNext.Value.Enabled));
        }

        [Fact]
        public void RadioPresetPlaysAndSlotsEndAtTheLast()
        {
            IProxyRadio proxy = Create<IProxyRadio, ServiceRadioMock>(d => new ServiceRadioMock(d, iLog), out var mock);
            // Slot 1 is set before slot 0, yet the listing follows slot numbers, not command
            // order. Slot 100 is past the last slot, so the command itself throws.
            Words(mock, "preset 1 http://b Radio B");
            Words(mock, "preset 0 http://a Radio A");
            Assert.Throws<ArgumentOutOfRangeException>(() => Words(mock, "preset 100 http://c Radio C"));

            IMediaPreset preset = null;
            // Reads only the entry at index 1, which is Radio B, and plays it through the preset
            // object rather than through the proxy.
            iNetwork.Execute(() => proxy.Snapshot.Value.Read(1, 1, CancellationToken.None, f => preset = f.Data.Single()));
            Done(preset.Play());

            Assert.Equal("Playing", Read(() => proxy.TransportState.Value));
            Assert.Equal(new[] { "Radio A", "Radio B*" }, Entries(proxy.Snapshot));
        }

        [Fact]
        public void APinSetByCommandIsListedAndInvokingItPlaysItInThePlaylist()
        {
            ServicePlaylistMock playlist = null;
            // The pins mock gets a count of 2, so the valid indexes are 0 and 1, as the refused
            // "set 2" shows. It also gets one accepted mode and a playlist mock that it plays pins
            // through. The playlist mock is captured so the test can watch it directly.
            ProxyPins proxy = Create<ProxyPins, ServicePinsMock>(d => new ServicePinsMock(d, 2, new[] { "qobuz" }, playlist = new ServicePlaylistMock(d, iLog), iLog), out var mock);
            // Sets index 1. The words after the URL are joined back into the title Blue Hours.
            Words(mock, "set 1 qobuz album http://127.0.0.1/album/1 Blue Hours");
            Assert.Throws<ArgumentOutOfRangeException>(() => Words(mock, "set 2 qobuz album http://127.0.0.1/album/2 Red"));
            // Only index 1 of the two is set, so DeviceCountSparse reads 1.
            Assert.Equal(1u, Read(() => proxy.DeviceCountSparse.Value));

            var read = new TaskCompletionSource<IMediaPreset[]>();
            // The read hands its data to a TaskCompletionSource, which is then waited on with a
            // timeout. This avoids assuming the data is ready when Execute returns.
            iNetwork.Execute(() => proxy.Snapshot.Value.Read(0, 2, CancellationToken.None, f => read.SetResult(f.Data.ToArray())));
            Assert.True(read.Task.Wait(10000));
            // Index 0 was never set, so it reads back as null.
            Assert.Null(read.Task.Result[0]);
            IMediaPreset pin = read.Task.Result[1];
            Assert.Equal("qobuz", pin[iNetwork.TagManager.Pins.Mode].Value);

            Done(pin.Play());
            // Invoking a pin plays it through the playlist mock, so the wait is on that mock's own
            // transport state and not on the pins proxy.
            iNetwork.WaitFor(() => playlist.TransportState.Value == "Playing");
            Assert.Equal(new[] { "Blue Hours*" }, Entries(playlist.Snapshot));
            // Index 2 is one past the count of 2, so InvokeIndex fails.
            Assert.IsType<ArgumentOutOfRangeException>(Failure(proxy.InvokeIndex(2)));
        }

        [Fact]
        public void DiscStepsThroughItsTracksAndStopsAtTheEnd()
        {
            IProxySdp proxy = Create<IProxySdp, ServiceSdpMock>(d => new ServiceSdpMock(d, iLog), out var mock);
            // The disc has no tracks yet, so Play fails with InvalidOperationException.
            Assert.IsType<InvalidOperationException>(Failure(proxy.Play()));
            Words(mock, "track One");
            Words(mock, "track Two");

            Done(proxy.Play());
            Done(proxy.Next());
            Assert.Equal(new[] { "One", "Two*" }, Entries(proxy.Snapshot));
            // Next on the last track stops playback instead of wrapping back to One.
            Done(proxy.Next());
            Assert.Equal("Stopped", Read(() => proxy.TransportState.Value));
        }

        [Fact]
        public void InfoReportsTheTrack()
        {
            IProxyInfo info = Create<IProxyInfo, ServiceInfoMock>(d => new ServiceInfoMock(d, iLog), out var infoMock);
            Words(infoMock, "metadata Blue Train");
            // Only the first of these details words, the 180-second duration, is checked below.
            Words(infoMock, "details 180 1411200 16 44100 true FLAC");

            Assert.Equal("Blue Train", Read(() => info.Metadata.Value.Metadata[iNetwork.TagManager.Audio.Title].Value));
            Assert.Equal(180u, Read(() => info.Details.Value.Duration));
            // No metatext command was sent, so Metatext stays disabled.
            Assert.False(Read(() => info.Metatext.Value.Enabled));
        }

        [Fact]
        public void TimeKeepsThePositionWithinTheTrack()
        {
            IProxyTime proxy = Create<IProxyTime, ServiceTimeMock>(d => new ServiceTimeMock(d, iLog), out var mock);
            Words(mock, "duration 180");
            Words(mock, "seconds 90");
            // 200 seconds is past the 180-second duration, so the mock throws and the position
            // stays at 90.
            Assert.Throws<ArgumentOutOfRangeException>(() => Words(mock, "seconds 200"));

            Assert.Equal(90u, Read(() => proxy.Seconds.Value));
            Assert.Equal(180u, Read(() => proxy.Duration.Value));
        }

        [Fact]
        public void ReceiverWaitsUntilItHasASender()
        {
            IProxyReceiver proxy = Create<IProxyReceiver, ServiceReceiverMock>(d => new ServiceReceiverMock(d, iLog), out var mock);

            // Play succeeds without a sender, but the state stays Waiting until the "sender true"
            // command arrives.
            Done(proxy.Play());
            Assert.Equal("Waiting", Read(() => proxy.TransportState.Value));
            Words(mock, "sender true");
            Assert.Equal("Playing", Read(() => proxy.TransportState.Value));
        }

        [Fact]
        public void SenderReportsItsName()
        {
            IProxySender proxy = Create<IProxySender, ServiceSenderMock>(d => new ServiceSenderMock(d, iLog), out var mock);
            // The words after "name" are joined back into a single name.
            Words(mock, "name Living Room");

            Assert.Equal("Living Room", Read(() => proxy.Metadata.Value.Name));
        }
    }
}
