using CyreTro.Os.App;

namespace CyreTro.Os.Exakt
{
    /// <summary>
    /// Proxy for the Exakt service; DeviceList changes whenever the Exakt group's membership
    /// changes.
    /// </summary>
    public interface IProxyExakt : IProxy
    {
        /// <summary>
        /// Tracks the device list of the exakt group
        /// </summary>
        IWatchable<DeviceList> DeviceList { get; }
    }
}
