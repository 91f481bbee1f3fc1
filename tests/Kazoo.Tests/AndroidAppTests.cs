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
            // Other screen tests' rooms may be listed too.
            var rooms = WaitFor(() => Items("roomlist").Select(i => i.Split(" / ")[0]).ToList(), r => r.Contains("Kitchen") && r.Contains("Lounge"));
            Assert.Equal(new[] { "Kitchen", "Lounge" }, rooms.Intersect(new[] { "Kitchen", "Lounge" }));

            ItemClick("roomlist", rooms.IndexOf("Kitchen"));
            Assert.Equal("Kitchen", WaitFor(() => Texts(V("toolbar", kazoo.Window.DecorView)).FirstOrDefault(), t => t == "Kitchen"));
        }
    }
}
