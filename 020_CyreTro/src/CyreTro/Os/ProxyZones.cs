/*
 * A per-device view of a ServiceZones that exposes its mappings watchable and keeps no state of
 * its own.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Forwards to the shared ServiceZones.
    /// </summary>
    public class ProxyZones : Proxy<ServiceZones>, IProxyZones
    {
        public ProxyZones(ServiceZones aService, IDevice aDevice)
            : base(aService, aDevice)
        {
        }

        public IWatchable<IEnumerable<IZoneMapping>> Mappings => service.Mappings;
    }
}
