using System.Linq;
using CyreTro.Net.ControlPoint;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// A player update run from the settings page's player updates tab, over the core booted in
    /// mocking mode and a stand-in player with an update announced to its Volkano topology.
    /// In the "Players" collection, which runs alone, since it both announces a player and
    /// holds the core's mocking port and Mvx.
    /// </summary>
    [Collection("Players")]
    public class DeviceUpdateViewModelTests
    {
        [Fact]
        public void ADeviceUpdateRunsFromItsViewModel()
        {
            var player = new StandInPlayer("udn-00:21", "00:21") { ProductId = "P-00:21", AvailableUpdate = "2.0", Room = "Kitchen" };
            player.Attributes["Upnp.Service.peldevio-co-uk.Volkano"] = "1";
            player.Attributes["Upnp.Service.av-cyretro-org.Product"] = "1";
            player.Attributes["Upnp.Service.peldevio-co-uk.Update"] = "2";
            using (var core = new BootedCore())
            {
                try
                {
                    player.Announce();
                    var updates = SupportViewModelTests.HomeAndSettingsTabs(core).Item2.OfType<DeviceUpdateViewModel>().Single();

                    var device = core.WaitFor(() => updates.DeviceList.SingleOrDefault(),
                        d => d?.ViewModelState == EUpdatableDeviceViewModelState.FirmwareUpdateAvailable && d.RoomName == "Kitchen");
                    Assert.Equal(("00:21", "2.0"), (device.MacAddress, device.NewFirmwareVersion));
                    core.Thread.Execute(() => updates.CommandUpdateAll.Execute(null));

                    device = core.WaitFor(() => updates.DeviceList.SingleOrDefault(), d => d?.ViewModelState == EUpdatableDeviceViewModelState.UpdateSuccess);
                    Assert.Equal(EUpdatableDeviceViewModelState.UpdateSuccess, device?.ViewModelState);
                    Assert.Equal("2.0", player.SoftwareVersion);
                }
                finally
                {
                    player.Withdraw();
                }
            }
        }
    }
}
