/*
 * Boots the core in mocking mode, loads playback view models through the helpers imported from
 * ViewModelTests1, and checks that commands do nothing when there is nothing to act on. The "Mvx"
 * collection stops xUnit from running these tests in parallel with others in that collection.
 */
using Kazoo.Core;
using Xunit;
using static Kazoo.Tests.ViewModelTests1;

namespace Kazoo.Tests
{
    /// <summary>
    /// What the playback view models refuse, over the booted core in mocking mode (their jobs run
    /// from the screens in PlaybackScreenTests).
    /// </summary>
    [Collection("Mvx")]
    public class ViewModelTests2
    {
        [Fact]
        public void AnEmptyQueueDoesNotPlay()
        {
            using (var core = new BootedCore())
            {
                // Sets up kitchen-1 through the core's command interpreter before any view model
                // is loaded.
                core.Run("network create kitchen-1 Kitchen Playlist Radio");
                Load<KazooViewModel>(core);
                var transport = Load<TransportControlsFooterViewModel>(core);
                // WaitFor polls the getter until the predicate holds, so the transport starts from
                // a settled Stopped state.
                Assert.Equal("Stopped", core.WaitFor(() => transport.TransportState, s => s == "Stopped"));

                Execute(core, transport.CommandPlayback);
                // Moving kitchen-1's time makes the device report again, so the next wait sees any
                // state the play command caused.
                core.Run("network kitchen-1 time seconds 0");
                Assert.Equal("Stopped", core.WaitFor(() => transport.TransportState, s => s != null));
                // View models are disposed on the core's thread, the same thread they were loaded
                // on.
                core.Thread.Execute(transport.Dispose);
            }
        }

        [Fact]
        public void WithNoRoomTheVolumeScreenDoesNotOpen()
        {
            using (var core = new BootedCore())
            {
                var footer = Load<VolumeControlFooterViewModel>(core);
                // With no room, the open command navigates to KazooViewModel rather than to a
                // volume screen.
                Assert.Equal(typeof(KazooViewModel), Execute(core, footer.CommandOpen).ViewModelType);
                core.Thread.Execute(footer.Dispose);
            }
        }
    }
}
