/*
 * Contract for a device's room-name setting: a watchable configuration value, proxy replacement,
 * and an asynchronous rename returning success.
 */
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;
using teldaBex.DeviceConfiguration.ConfigurationValues;

namespace teldaBex.DeviceConfiguration.Components
{
    internal interface IRoomInformationConfiguration
    {
        IStringConfigurationValue RoomName { get; }
        void UpdateProxy(IProxyConfigApp newProxy);

        Task<bool> SetRoomName(string newRoomName);
    }
}
