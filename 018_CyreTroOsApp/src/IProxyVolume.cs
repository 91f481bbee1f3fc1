using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Volume service.
    /// </summary>
    public interface IProxyVolume : IProxy
    {
        IWatchable<uint> Volume { get; }
        IWatchable<bool> Mute { get; }
        /// <summary>
        /// The highest volume the device will go to.
        /// </summary>
        IWatchable<uint> VolumeLimit { get; }

        Task SetMute(bool aValue);
        Task VolumeInc();
        Task VolumeDec();
    }
}
