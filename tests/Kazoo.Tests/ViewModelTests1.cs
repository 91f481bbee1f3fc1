using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyreTro.Os.App;
using Kazoo.Core;
using Kazoo.Core.Controllers;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Converters;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The app's view models over the booted core in mocking mode: home, rooms and grouping.
    /// Each is loaded as the app loads it (KazooViewModelLoader over the default loader) and
    /// resumed as the presenter does; commands run on the watchable thread.
    /// </summary>
    [Collection("Mvx")]
    public class ViewModelTests1
    {
        /// <summary>Loads the view model a request names (e.g. one a command asked the dispatcher to show).</summary>
        public static IMvxViewModel Load(BootedCore aCore, MvxViewModelRequest aRequest)
        {
            IMvxViewModel vm = null;
            aCore.Thread.Execute(() =>
            {
                vm = new KazooViewModelLoader(new MvxDefaultViewModelLoader(), aCore.Model.NavigationController).LoadViewModel(aRequest, null);
                (vm as ISuspendableViewModel)?.Resume();
            });
            return vm;
        }

        public static T Load<T>(BootedCore aCore) where T : IMvxViewModel
        {
            return (T)Load(aCore, new MvxViewModelRequest { ViewModelType = typeof(T), ParameterValues = new Dictionary<string, string>() });
        }

        /// <summary>Runs a command on the watchable thread and gives the last view model request it made.</summary>
        public static MvxViewModelRequest Execute(BootedCore aCore, System.Windows.Input.ICommand aCommand, object aParameter = null)
        {
            aCore.Thread.Execute(() => aCommand.Execute(aParameter));
            lock (aCore.Dispatcher.Requests)
            {
                return aCore.Dispatcher.Requests.LastOrDefault();
            }
        }

        /// <summary>The latest request to show a view model of that type, once there is one.</summary>
        public static MvxViewModelRequest Shown(BootedCore aCore, System.Type aType)
        {
            return aCore.WaitFor(() => { lock (aCore.Dispatcher.Requests) { return aCore.Dispatcher.Requests.LastOrDefault(r => r.ViewModelType == aType); } }, r => r != null);
        }

        /// <summary>What a binding through that value converter shows.</summary>
        public static string Text(IMvxValueConverter aConverter, object aValue)
        {
            return (string)aConverter.Convert(aValue, typeof(string), null, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void PickingARoomShowsItOnTheHomeScreenAndItsItemTogglesStandby()
        {
            using (var core = new BootedCore())
            {
                core.Run(BootedCore.kScript);
                var home = Load<KazooViewModel>(core);
                MvxViewModelRequest request = Execute(core, home.CommandRooms);
                Assert.Equal(typeof(RoomsViewModel), request.ViewModelType);
                var rooms = (RoomsViewModel)Load(core, request);
                Assert.Equal(2, core.WaitFor(() => rooms.RoomCount, n => n == 2));

                RoomItem lounge = core.WaitFor(() => rooms.Rooms.SingleOrDefault(r => r.Name == "Lounge"), r => r != null);
                Execute(core, rooms.CommandSet, lounge);
                Assert.Equal("Lounge", core.WaitFor(() => home.RoomNameAndListenerCount, n => n == "Lounge"));
                Assert.True(core.WaitFor(() => lounge.IsSelected, s => s));
                Assert.Contains(rooms, core.Dispatcher.Closed);

                // The Lounge is in standby: its item wakes it, then puts it back.
                Assert.True(lounge.IsStandby);
                Execute(core, lounge.CommandStandby);
                Assert.False(core.WaitFor(() => lounge.IsStandby, s => !s));
                Execute(core, lounge.CommandStandby);
                Assert.Equal(EStandby.eAllInStandby, core.WaitFor(() => lounge.Room.Standby.Value, s => s == EStandby.eAllInStandby));
                core.Thread.Execute(rooms.Dispose);
            }
        }

        [Fact]
        public void AListenerRoomJoinsAndLeavesASenderThroughTheGroupViewModel()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist Receiver\nnetwork create lounge-1 Lounge Playlist Receiver\nnetwork create hall-1 Hall Playlist");
                var rooms = Load<RoomsViewModel>(core);
                RoomItem kitchen = core.WaitFor(() => rooms.Rooms.SingleOrDefault(r => r.Name == "Kitchen"), r => r != null);
                var group = (GroupViewModel)Load(core, Execute(core, kitchen.CommandGroup));
                Assert.Equal("Kitchen", group.Room?.Name);

                // The Hall has no Receiver source, so only the Lounge can listen.
                RoomItemInGroup lounge = core.WaitFor(() => group.Rooms.SingleOrDefault(), r => r != null);
                Assert.Equal("Lounge", lounge.Room.Name);
                Execute(core, group.CommandSet, lounge);
                Assert.True(core.WaitFor(() => lounge.InGroup, g => g));
                Assert.Equal("Kitchen  +1", core.WaitFor(() => kitchen.Name, n => n.EndsWith("+1")));

                Execute(core, group.CommandSet, lounge);
                Assert.False(core.WaitFor(() => lounge.InGroup, g => !g));
                Assert.False(core.WaitFor(() => kitchen.HasListeners, l => !l));
                core.Thread.Execute(() => { group.Dispose(); rooms.Dispose(); });
            }
        }
    }
}
