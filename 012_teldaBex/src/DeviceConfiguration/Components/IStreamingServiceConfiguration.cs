/*
 * Internal contract for streaming-service settings: the watchable set of services, proxy
 * replacement, and asynchronous enabling or disabling by service id.
 */
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.Components
{
    internal interface IStreamingServiceConfiguration
    {
        IWatchableUnordered<IStreamingServiceConfigurationValue> StreamingServices { get; }
        void UpdateProxy(IProxyConfigApp newProxy);
        Task<bool> SetServiceEnabled(string serviceId, bool isEnabled);
    }
}
