/*
 * Boots the application core through BootedCore and checks two paths. In the first, the first
 * navigation request is made at boot, and the house model follows the script commands that are run
 * against it. In the second, an old Options.xml in the app folder is read into version 2 settings,
 * and a change made in one boot is still there in the next boot of the same folder.
 */
using System;
using System.IO;
using System.Linq;
using CyreTro.Os.App;
using Kazoo.Core;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The app core as the host starts it, in mocking mode: Application.Init and Start, then
    /// mock scripts posted to its mocking server.
    /// </summary>
    [Collection("Mvx")]
    public class AppBootTests
    {
        [Fact]
        public void MockBootShowsKazooFirstAndTheModelFollowsTheScripts()
        {
            using (var core = new BootedCore())
            {
                // The dispatcher records requests in order, so the first one is the request made
                // during boot, before any script has run.
                Assert.Equal(typeof(KazooViewModel), core.Dispatcher.Requests.First().ViewModelType);

                core.Run(BootedCore.kScript);
                // WaitFor polls the getter until the predicate holds, because the model applies
                // script commands asynchronously. The names are sorted so the check does not
                // depend on the order of the rooms dictionary.
                Assert.Equal(new[] { "Kitchen", "Lounge" }, core.WaitFor(() => RoomNames(core.Model), n => n.Length == 2));
                IStandardRoom lounge = core.Room("Lounge");
                Assert.Equal(EStandby.eAllInStandby, core.WaitFor(() => lounge.Standby.Value, s => s == EStandby.eAllInStandby));

                // The room is fetched after this command and then awaited, because its standby
                // value changes only once the model has handled the command.
                core.Run("network kitchen-1 product standby true");
                IStandardRoom kitchen = core.Room("Kitchen");
                Assert.Equal(EStandby.eAllInStandby, core.WaitFor(() => kitchen.Standby.Value, s => s == EStandby.eAllInStandby));
            }
        }

        [Fact]
        public void VersionOneSettingsAreMigratedOnceAndKeptForTheNextRun()
        {
            using (var temp = new TempFolder())
            {
                // A settings file with only a room entry and no version. After boot the room must
                // read Kitchen and Version must read 2.
                File.WriteAllText(Path.Combine(temp.Path, "Options.xml"),
                    "<Dictionary><Entry><Key>kazoo.room</Key><Value>Kitchen</Value></Entry></Dictionary>");
                using (var core = new BootedCore(temp))
                {
                    Assert.Equal("Kitchen", core.Model.Settings.Room);
                    Assert.Equal(2u, core.Model.Settings.Version);
                    // The room is changed inside the first using block, so it is saved when that
                    // core is disposed. The second boot must then see Lounge rather than Kitchen,
                    // which shows the old file is not read again.
                    core.Model.Settings.Room = "Lounge";
                }
                using (var core = new BootedCore(temp))
                {
                    Assert.Equal("Lounge", core.Model.Settings.Room);
                }
            }
        }

        static string[] RoomNames(IModel aModel)
        {
            return aModel.House.Rooms.Values.Select(r => r.Name).OrderBy(n => n).ToArray();
        }
    }
}
