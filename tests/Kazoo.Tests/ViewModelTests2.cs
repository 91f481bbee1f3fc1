using CyreTro.Os.App;
using Kazoo.Core;
using Kazoo.Core.ValueConverters;
using Xunit;
using static Kazoo.Tests.ViewModelTests1;

namespace Kazoo.Tests
{
    /// <summary>
    /// The playback view models over the booted core in mocking mode: now playing, transport
    /// controls and volume, on the one room the script makes (the app selects it).
    /// </summary>
    [Collection("Mvx")]
    public class ViewModelTests2
    {
        [Fact]
        public void NowPlayingAndTransportFollowPlayPauseAndSkip()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist Radio");
                Load<KazooViewModel>(core);
                var transport = Load<TransportControlsFooterViewModel>(core);
                var nowPlaying = Load<NowPlayingFullscreenViewModel>(core);
                Assert.Equal("Stopped", core.WaitFor(() => transport.TransportState, s => s == "Stopped"));

                // An empty queue does not play.
                Execute(core, transport.CommandPlayback);
                core.Run("network kitchen-1 time seconds 0");
                Assert.Equal("Stopped", core.WaitFor(() => transport.TransportState, s => s != null));

                core.Run(@"network kitchen-1 playlist insert http://127.0.0.1/one.flac One
network kitchen-1 playlist insert http://127.0.0.1/two.flac Two
network kitchen-1 info metadata One
network kitchen-1 info details 200 1411 16 44100 true FLAC
network kitchen-1 time duration 200
network kitchen-1 time seconds 42");
                Assert.Equal("One", core.WaitFor(() => Text(new RoomInfoTitleValueConverter(), nowPlaying.RoomInfo), t => t == "One"));
                Assert.Equal("0:42", core.WaitFor(() => Text(new TimeInMinutesAndSecondsValueConverter(), nowPlaying.Seconds), t => t == "0:42"));
                Assert.Equal("3:20", Text(new TimeInMinutesAndSecondsValueConverter(), nowPlaying.Duration));

                Execute(core, transport.CommandPlayback);
                Assert.True(core.WaitFor(() => transport.ShowPause, p => p));
                Assert.Equal("Two", core.WaitFor(() => Text(new MediaMetadataTitleValueConverter(), nowPlaying.MetadataNext?.Metadata), t => t == "Two"));
                Execute(core, transport.CommandPlayback);
                Assert.Equal("Paused", core.WaitFor(() => transport.TransportState, s => s == "Paused"));

                Assert.True(core.WaitFor(() => transport.CanNext, n => n));
                Execute(core, transport.CommandNext);
                Assert.False(core.WaitFor(() => nowPlaying.HasMetadataNext, n => !n));
                core.Thread.Execute(() => { transport.Dispose(); nowPlaying.Dispose(); });
            }
        }

        [Fact]
        public void VolumeGoesUpDownAndMutesThroughTheVolumeViewModels()
        {
            using (var core = new BootedCore())
            {
                var footer = Load<VolumeControlFooterViewModel>(core);
                // No room, no volume: the volume screen does not open.
                Assert.Equal(typeof(KazooViewModel), Execute(core, footer.CommandOpen).ViewModelType);

                core.Run("network create kitchen-1 Kitchen Playlist\nnetwork kitchen-1 volume volume 10");
                Assert.True(core.WaitFor(() => footer.HasVolume, h => h));
                var volume = (VolumeViewModel)Load(core, Execute(core, footer.CommandOpen));
                Assert.Equal(10u, core.WaitFor(() => volume.Volume, v => v == 10));

                Execute(core, volume.CommandIncrement);
                Assert.Equal(11u, core.WaitFor(() => footer.Volume, v => v == 11));
                Execute(core, volume.CommandDecrement);
                Execute(core, volume.CommandDecrement);
                Assert.Equal(9u, core.WaitFor(() => volume.Volume, v => v == 9));
                Execute(core, volume.CommandMute, true);
                Assert.Equal(EVolumeState.EVS_Muted, core.WaitFor(() => footer.VolumeState, s => s == EVolumeState.EVS_Muted));
                Assert.True(volume.Mute);
                core.Thread.Execute(() => { footer.Dispose(); volume.Dispose(); });
            }
        }
    }
}
