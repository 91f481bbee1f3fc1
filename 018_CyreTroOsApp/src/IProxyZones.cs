using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto the Zones service of a zone master, the device that sends audio from its inputs
    /// to the devices of its outputs.
    /// </summary>
    public interface IProxyZones : IProxy
    {
        IWatchable<IEnumerable<IZoneMapping>> Mappings { get; }
    }
}
