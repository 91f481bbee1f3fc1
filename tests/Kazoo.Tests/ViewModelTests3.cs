using System.Linq;
using CyreTro.Os.App;
using Kazoo.Core;
using Kazoo.Core.Common.ViewModels.Actions;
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
    /// queue and pins of the one room the script makes (the app selects it). The queue's, radio
    /// presets' and inputs' jobs run from their screens (PlaybackScreenTests, HomeScreenTests).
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

        [Fact]
        public void ThePinsSelectionOpensForAnInputWhichCanBePinnedToTheDeviceOnly()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist\n"
                    + "network kitchen-1 product sourcexml <SourceList><Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source>"
                    + "<Source><Name>Phono</Name><Type>Analog</Type><Visible>false</Visible><SystemName>Phono</SystemName></Source></SourceList>");
                Load<KazooViewModel>(core);
                var inputs = Load<InputsViewModel>(core);
                var phono = (PinnableMediaPresetItem)core.WaitFor(() => inputs.Items?.FirstOrDefault(), p => p != null);
                Assert.True(core.WaitFor(() => phono.ShowCommandPin, s => s));

                // The selection's watchers see no item to pin at first; what can be pinned follows
                // once the input is set.
                var selection = (PinsSelectionViewModel)Load(core, Execute(core, phono.CommandPin));
                Assert.True(selection.CanPinToDevice);
                Assert.False(selection.CanPinToAccount);
                core.Thread.Execute(() => { selection.Dispose(); inputs.Dispose(); });
            }
        }
    }
}
