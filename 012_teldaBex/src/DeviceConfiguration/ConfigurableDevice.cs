/*
 * Wraps one device as a configurable product. It works out whether configuration is possible and,
 * if not, why. It also hands the device's proxies to three components that own the room name, the
 * sources and the streaming services. Whenever the underlying device changes, OnDeviceUpdated
 * recomputes both watchables and points every component at the new proxies; a null device detaches
 * them all. Reads pass straight through to the components' watchables, and each setter forwards to
 * the component that owns the value and returns that component's Task<bool>.
 */
using teldaBex.Common;
using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace teldaBex.DeviceConfiguration
{
    class ConfigurableDevice : ProductBase, IConfigurableDevice
    {
        // Some components are named with a 'v1' suffix, (e.g. ConfigApp). This suffix is used to mean they come from
        // the V1 service and familiarise the user with the term and services available in the product definitions themselves.
        // Service members exposed by these components are not V1 specific, hence the lack of a suffix in those cases.

        readonly Components.SourceConfiguration sourceConfiguration;
        readonly Components.RoomInformationConfiguration roomInformationConfiguration;
        /// <summary>
        /// Published flag for whether configuration is possible; it starts false and only
        /// UpdateSupportsConfiguration changes it.
        /// </summary>
        readonly Watchable<bool> watchableSupportsConfiguration;
        readonly Components.StreamingServiceConfiguration streamingServiceConfiguration;
        /// <summary>
        /// Published reason that configuration is unavailable; it starts as None and is rewritten
        /// on every device update.
        /// </summary>
        readonly Watchable<EUnsupportedConfigurationReason> watchableUnsupportedReason;

        public ConfigurableDevice(IVolkanoDevice device, IWatchableThread thread, ILog log, IEnumerable<string> supportedStreamingServiceIds)
                                  :base(log, thread)
        {
            // The components and watchables are all built before the device is applied at the end
            // of the constructor, because OnDeviceUpdated uses each of them.
            sourceConfiguration = new Components.SourceConfiguration(this.Thread, this.Log);
            roomInformationConfiguration = new Components.RoomInformationConfiguration(this.Thread, this.Log);
            streamingServiceConfiguration = new Components.StreamingServiceConfiguration(this.Log, this.Thread, supportedStreamingServiceIds);

            watchableSupportsConfiguration = new Watchable<bool>(Thread, "SupportsConfiguration", false);
            watchableUnsupportedReason = new Watchable<EUnsupportedConfigurationReason>(this.Thread, "UnsupportedREa", EUnsupportedConfigurationReason.None);

            // Base class will handle all raising of base properties.
            UpdateUnderlyingDevice(device);
        }

        public IWatchable<bool> SupportsConfiguration
        {
            get { return watchableSupportsConfiguration; }
        }

        public IWatchable<EUnsupportedConfigurationReason> UnsupportedReason { get { return watchableUnsupportedReason; } }
        public IStringConfigurationValue RoomName { get { return roomInformationConfiguration.RoomName; } }
        public IWatchableUnordered<IStreamingServiceConfigurationValue> StreamingServices { get { return streamingServiceConfiguration.StreamingServices; } }
        public IWatchableUnordered<ISourceConfigurationValue> Sources { get { return sourceConfiguration.Sources; } }

        public Task<bool> SetRoomName(string newRoomName) { return roomInformationConfiguration.SetRoomName(newRoomName); }
        public Task<bool> SetSourceName(string sourceSystemName, string newSourceName) { return sourceConfiguration.SetSourceName(sourceSystemName, newSourceName); }
        public Task<bool> SetSourceVisibility(string sourceSystemName, bool isSourceVisible) { return sourceConfiguration.SetSourceVisibility(sourceSystemName, isSourceVisible); }
        public Task<bool> SetStreamingServiceEnabled(string serviceId, bool serviceEnabled) { return streamingServiceConfiguration.SetServiceEnabled(serviceId, serviceEnabled); }

        /// <summary>
        /// Support flags are set first, then proxies. With a null device the ?. operators pass null
        /// proxies, so every component is detached.
        /// </summary>
        protected override void OnDeviceUpdated(IVolkanoDevice newDevice)
        {
            UpdateSupportsConfiguration(newDevice);
            UpdateProxies(newDevice?.ProxyProduct, newDevice?.ProxyConfigApp);
        }
        
        /// <summary>
        /// Support needs all three: a device, IsMain true and SupportsConfiguration true. A device
        /// that is not main gives false even when it reports the config service. The reason is then
        /// derived from the same device.
        /// </summary>
        void UpdateSupportsConfiguration(IVolkanoDevice device)
        {
            bool existsAndIsMain = device != null && device.IsMain;
            bool hasConfigAppService = device != null && device.SupportsConfiguration;
            bool supportsConfiguration = device != null && existsAndIsMain && hasConfigAppService;
            watchableSupportsConfiguration.Update(supportsConfiguration);

            UpdateUnsupportedReason(device);
        }

        /// <summary>
        /// The first matching branch wins. For example, a device with SupportsConfiguration false,
        /// IsFallback true and no ProxyConfigApp gets IsInFallback, because fallback is tested
        /// before the missing service. This tests device.SupportsConfiguration alone, so a non-main
        /// device that reports support gets None while SupportsConfiguration is false.
        /// </summary>
        void UpdateUnsupportedReason(IVolkanoDevice device)
        {
            if (device == null)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.Unavailable);
            }
            else if (device.SupportsConfiguration)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.None);
            }
            else if (device.IsFallback)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.IsInFallback);
            }
            else if (device.ProxyConfigApp == null)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.NoConfigAppService);
            }
            else
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.Unknown);
            }
        }

        /// <summary>
        /// Room and streaming components take only the config app proxy; the source component takes
        /// the product proxy as well.
        /// </summary>
        void UpdateProxies(IProxyProduct proxyProduct, IProxyConfigApp proxyConfigApp)
        {
            roomInformationConfiguration.UpdateProxy(proxyConfigApp);
            streamingServiceConfiguration.UpdateProxy(proxyConfigApp);
            sourceConfiguration.UpdateProxy(proxyProduct, proxyConfigApp);
        }

        /// <summary>
        /// The Disposed check stops a second call from disposing the components and watchables
        /// twice; base.Dispose runs either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !Disposed)
            {
                sourceConfiguration.Dispose();
                roomInformationConfiguration.Dispose();
                streamingServiceConfiguration.Dispose();
                watchableSupportsConfiguration.Dispose();
                watchableUnsupportedReason.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
