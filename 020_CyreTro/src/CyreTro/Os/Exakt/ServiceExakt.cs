/*
 * Base for the Exakt services. It owns a watchable device list, created empty on the device's
 * network, and hands each caller device its own ProxyExakt. It disposes the watchable before the
 * base service.
 */
using CyreTro.Os.App;

namespace CyreTro.Os.Exakt
{
    public abstract class ServiceExakt : Service
    {
        protected readonly uint serviceVersion;
        protected Watchable<DeviceList> watchableDeviceList;

        protected ServiceExakt(IInjectorDevice device, meldaTo.ILog log, uint serviceVersion) : base(device, log)
        {
            this.serviceVersion = serviceVersion;
            this.watchableDeviceList = new Watchable<DeviceList>(device.Network, "DeviceList", new DeviceList());
        }

        public IWatchable<DeviceList> DeviceList => watchableDeviceList;

        public override IProxy OnCreate(IDevice device)
        {
            return new ProxyExakt(this, device);
        }

        public override void Dispose()
        {
            watchableDeviceList?.Dispose();
            // Nulling the field means a repeated Dispose skips the watchable through the
            // null-conditional call.
            watchableDeviceList = null;
            base.Dispose();
        }
    }
}
