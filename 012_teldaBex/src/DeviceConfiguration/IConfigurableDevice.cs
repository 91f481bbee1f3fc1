/*
 * Public view of a product whose settings can be changed: watchable support state and reason, room
 * name, sources and streaming services, and asynchronous setters that each return a success flag.
 * It extends IProduct, so identity, availability and Exakt devices come from there.
 */
using System.Threading.Tasks;
using teldaBex.Common;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration
{
    public interface IConfigurableDevice : IProduct
    {
        IWatchable<bool> SupportsConfiguration { get; }

        IWatchable<EUnsupportedConfigurationReason> UnsupportedReason { get; }

        IStringConfigurationValue RoomName { get; }

        IWatchableUnordered<ISourceConfigurationValue> Sources { get; }

        IWatchableUnordered<IStreamingServiceConfigurationValue> StreamingServices { get; }

        Task<bool> SetRoomName(string newRoomName);
        Task<bool> SetSourceName(string sourceSystemName, string newSourceName);
        Task<bool> SetSourceVisibility(string sourceSystemName, bool sourceIsVisible);

        Task<bool> SetStreamingServiceEnabled(string serviceId, bool isServiceEnabled);
    }
}
