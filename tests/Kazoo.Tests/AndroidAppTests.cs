using System.Linq;
using KazooAndroid;
using Xunit;
using static Kazoo.Tests.LaunchedApp;

namespace Kazoo.Tests
{
    /// <summary>
    /// The Android app (007) as the host example starts it over the Android stand-in: KazooAndroid,
    /// then MainActivity with the extra Mocking = true.
    /// </summary>
    [Collection("Screens")]
    public class AndroidAppTests
    {
        private readonly LaunchedApp iApp;

        public AndroidAppTests(LaunchedApp aApp)
        {
            iApp = aApp;
        }

        [Fact]
        public void MockingLaunchShowsKazooThenTheScriptsRoomsAndTheChosenRoomOnTheToolbar()
        {
            KazooView kazoo = Top<KazooView>();
            Assert.IsType<Kazoo.Core.KazooViewModel>(kazoo.ViewModel);
            iApp.Script(BootedCore.kScript);

            Ui(() => kazoo.ViewModel.CommandRooms.Execute(null));
            // other screen tests may have rooms of their own in the list
            string[] rooms = WaitFor(() => Items("roomlist").Select(i => i.Split(" / ")[0]).ToArray(), r => r.Contains("Kitchen") && r.Contains("Lounge"));
            Assert.Contains("Lounge", rooms);

            ItemClick("roomlist", System.Array.IndexOf(rooms, "Kitchen"));
            Assert.Equal("Kitchen", WaitFor(() => Texts(V("toolbar", kazoo.Window.DecorView)).FirstOrDefault(), t => t == "Kitchen"));
        }
    }
}
