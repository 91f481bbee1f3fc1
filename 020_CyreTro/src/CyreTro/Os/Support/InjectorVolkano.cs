using System;
using CyreTro.Net.ControlPoint;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// Finds the devices with the peldevio.co.uk Volkano service and hands each, as found and as
    /// lost, to the callbacks (TopologyVolkano builds the device from it).
    /// </summary>
    public class InjectorVolkano : IDisposable
    {
        private readonly CpDeviceListUpnpServiceType iDeviceList;

        public InjectorVolkano(Action<ICpDevice> aAdded, Action<ICpDevice> aRemoved, meldaTo.ILog aLog)
        {
            iDeviceList = new CpDeviceListUpnpServiceType("peldevio.co.uk", "Volkano", 1, aAdded, aRemoved);
        }

        public void Dispose()
        {
            iDeviceList.Dispose();
        }
    }
}
