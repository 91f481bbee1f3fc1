using System.Linq;
using CyreTro.Os.App;
using Kazoo.Core;
using Kazoo.Core.Pins;
using Kazoo.Core.Pins.ViewModels;
using Kazoo.Core.Playlists;
using Kazoo.Core.ValueConverters;
using Xunit;
using static Kazoo.Tests.ViewModelTests1;

namespace Kazoo.Tests
{
    /// <summary>
    /// The source view models over the booted core in mocking mode: the queue's rule for an empty
    /// queue and pins of the one room the script makes (the app selects it). The queue's and radio
    /// presets' jobs run from their screens in PlaybackScreenTests.
    /// </summary>
    [Collection("Mvx")]
    public class ViewModelTests3
    {
        [Fact]
        public void AnEmptyQueueCannotBeEdited()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist");
                Load<KazooViewModel>(core);
                var queue = Load<PlaylistViewModel>(core);
                Assert.True(core.WaitFor(() => queue.Room == "Kitchen" && queue.IsEmpty, e => e));
                Assert.False(queue.CanEdit);
                Assert.Empty(queue.PlaylistSnapshot);
                core.Thread.Execute(queue.Dispose);
            }
        }

        [Fact]
        public void APinIsInvokedAndOneIsDeleted()
        {
            using (var core = new BootedCore())
            {
                core.Run(@"network create kitchen-1 Kitchen Playlist Radio
network kitchen-1 pins set 0 cyretrosource playlist http://127.0.0.1/pin.flac Morning
network kitchen-1 pins set 1 cyretrosource playlist http://127.0.0.1/evening.flac Evening");
                Load<KazooViewModel>(core);
                var transport = Load<TransportControlsFooterViewModel>(core);
                var pins = Load<PinsViewModel>(core);
                Assert.Equal(2u, core.WaitFor(() => pins.DevicePinCount, n => n == 2));
                IMediaPreset morning = core.WaitFor(() => pins.Snapshot?.FirstOrDefault(), p => p != null);
                Assert.Equal("Morning", Text(new PinTitleValueConverter(), morning));
                Execute(core, pins.CommandSelectPin, morning);
                Assert.Equal("Playing", core.WaitFor(() => transport.TransportState, s => s == "Playing"));

                // Nothing selected, nothing to delete.
                Assert.False(pins.CommandDeleteSelected.CanExecute(null));
                Execute(core, pins.CommandIndexSelected, new PinSwapEntry(0, morning));
                Assert.Equal(1, pins.NumberToDelete);
                Execute(core, pins.CommandDeleteSelected);
                Assert.Equal(1u, core.WaitFor(() => pins.DevicePinCount, n => n == 1));
                core.Thread.Execute(() => { pins.Dispose(); transport.Dispose(); });
            }
        }
    }
}
