using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Sdp service, its disc player. The snapshot lists the disc's tracks.
    /// </summary>
    public interface IProxySdp : IProxy
    {
        IWatchable<string> TransportState { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> Shuffle { get; }
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task Previous();
        Task Next();
        Task SeekSecondAbsolute(uint aValue);
        Task SeekSecondRelative(int aValue);
        Task SetRepeat(bool aValue);
        Task SetShuffle(bool aValue);
    }
}
