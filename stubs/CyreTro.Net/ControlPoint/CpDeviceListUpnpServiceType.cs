// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint): own code written
// from its callers, the injectors in 020. See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// The devices on the network that offer one service type at a given version or above, e.g.
    /// domain "av.cyretro.org", type "Product", version 1. Added and removed run on a library
    /// thread as devices come and go; Refresh searches again. This stand-in searches no network,
    /// so it finds no devices and calls neither.
    /// </summary>
    public class CpDeviceListUpnpServiceType : IDisposable
    {
        public CpDeviceListUpnpServiceType(string aDomain, string aType, uint aVersion, Action<ICpDevice> aAdded, Action<ICpDevice> aRemoved)
        {
        }

        public void Refresh()
        {
        }

        public void Dispose()
        {
        }
    }
}
