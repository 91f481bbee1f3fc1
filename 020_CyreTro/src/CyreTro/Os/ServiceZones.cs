using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Zones services: it holds the zone master's routes, which subclasses update on
    /// the network thread.
    /// </summary>
    public abstract class ServiceZones : Service
    {
        protected readonly Watchable<IEnumerable<IZoneMapping>> mappings;

        protected ServiceZones(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            mappings = new Watchable<IEnumerable<IZoneMapping>>(aDevice.Network, "Mappings", new IZoneMapping[0]);
        }

        public IWatchable<IEnumerable<IZoneMapping>> Mappings => mappings;

        public override IProxy OnCreate(IDevice aDevice) => new ProxyZones(this, aDevice);

        public override void Dispose()
        {
            base.Dispose();
            mappings.Dispose();
        }
    }
}
