using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Radio service. Its presets are the snapshot's items; playing one
    /// tunes the radio to it.
    /// </summary>
    public interface IProxyRadio : IProxy
    {
        IWatchable<string> TransportState { get; }
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task SeekSecondAbsolute(uint aValue);
        Task SeekSecondRelative(int aValue);
        /// <summary>
        /// Tunes the radio to a stream that is not one of its presets.
        /// </summary>
        Task SetChannel(string aUri, IMediaMetadata aMetadata);
    }
}
