using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using Kazoo.Core;
using Kazoo.Core.Pins;
using Kazoo.Core.Pins.ViewModels;
using Kazoo.Core.Playlists;
using Kazoo.Core.ValueConverters;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Xunit;
using static Kazoo.Tests.ViewModelTests1;

namespace Kazoo.Tests
{
    /// <summary>
    /// The source view models over the booted core in mocking mode: the queue, radio presets
    /// and pins of the one room the script makes (the app selects it).
    /// </summary>
    [Collection("Mvx")]
    public class ViewModelTests3
    {
        [Fact]
        public void TheQueueListsMovesAndDeletesTracks()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist");
                Load<KazooViewModel>(core);
                var queue = Load<PlaylistViewModel>(core);
                Assert.True(core.WaitFor(() => queue.Room == "Kitchen" && queue.IsEmpty, e => e));
                Assert.False(queue.CanEdit);
                Assert.Empty(queue.PlaylistSnapshot);

                core.Run(@"network kitchen-1 playlist insert http://127.0.0.1/1.flac One
network kitchen-1 playlist insert http://127.0.0.1/2.flac Two
network kitchen-1 playlist insert http://127.0.0.1/3.flac Three");
                Assert.Equal("One Two Three", Titles(core, queue, "One Two Three"));

                // One goes after Three.
                IList<IPlaylistItem> tracks = Tracks(core, queue);
                Execute(core, queue.CommandReorder, new ReorderMap(tracks[2], new List<uint> { 1 }));
                Assert.Equal("Two Three One", Titles(core, queue, "Two Three One"));

                var notices = new List<MessageNotification>();
                using (Mvx.Resolve<IMvxMessenger>().Subscribe<MessageNotification>(notices.Add, MvxReference.Strong))
                {
                    Execute(core, queue.CommandDelete, new List<IPlaylistItem> { Tracks(core, queue)[1] });
                    Assert.Equal("Two One", Titles(core, queue, "Two One"));
                    Assert.Equal(EMessageNotification.DeleteDsTrackSuccess, core.WaitFor(() => notices.FirstOrDefault()?.Message, m => m != null));
                }
                core.Thread.Execute(queue.Dispose);
            }
        }

        [Fact]
        public void ARadioPresetPlays()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist Radio\nnetwork kitchen-1 radio preset 0 http://127.0.0.1/stream.mp3 Mock Radio");
                IStandardRoom kitchen = core.Room("Kitchen");
                Load<KazooViewModel>(core);
                var radio = Load<RadioViewModel>(core);
                PinnableMediaPresetItem preset = core.WaitFor(() => radio.Items.FirstOrDefault(), p => p != null);
                Assert.Equal("Mock Radio", Text(new MediaPresetTitleValueConverter(), preset.MediaPreset));
                Execute(core, radio.CommandSet, preset);
                Assert.Equal("Radio", core.WaitFor(() => kitchen.Source.Value?.Name, n => n == "Radio"));
                Assert.True(core.WaitFor(() => radio.Items.First().Playing, p => p));
                core.Thread.Execute(radio.Dispose);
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

        static IList<IPlaylistItem> Tracks(BootedCore aCore, PlaylistViewModel aQueue)
        {
            IList<IPlaylistItem> items = null;
            aCore.Thread.Execute(() => items = aQueue.PlaylistSnapshot.Where(i => !(i is IPlaylistAlbum)).ToList());
            return items;
        }

        static string Titles(BootedCore aCore, PlaylistViewModel aQueue, string aExpected)
        {
            return aCore.WaitFor(() => string.Join(" ", aQueue.PlaylistSnapshot.Where(i => !(i is IPlaylistAlbum))
                .Select(i => Text(new MediaMetadataTitleValueConverter(), i.Metadata))), t => t == aExpected);
        }
    }
}
