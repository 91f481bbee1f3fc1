using System.Linq;
using Kazoo.Core;
using Kazoo.Core.Common.ViewModels.Actions;
using Kazoo.Core.Playlists;
using Xunit;
using static Kazoo.Tests.ViewModelTests1;

namespace Kazoo.Tests
{
    /// <summary>
    /// The source view models over the booted core in mocking mode: the queue's rule for an empty
    /// queue and the pins selection's for an input, in the one room the script makes (the app
    /// selects it). The queue's, radio presets', inputs' and pins' jobs run from their screens
    /// (PlaybackScreenTests, HomeScreenTests, PlaylistScreenTests).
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
