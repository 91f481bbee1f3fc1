/*
 * Exposes a device's transport state as watchable values and its transport commands as tasks.
 * Callers can observe flags such as CanSeek while issuing Play, seek and similar commands.
 */
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Transport service, which controls whichever source is playing.
    /// </summary>
    public interface IProxyTransport : IProxy
    {
        IWatchable<string> TransportState { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> Shuffle { get; }
        IWatchable<bool> CanPause { get; }
        IWatchable<bool> CanSeek { get; }
        IWatchable<bool> CanNext { get; }
        IWatchable<bool> CanPrev { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task Previous();
        Task Next();
        Task SeekSecondAbsolute(uint aValue);
        /// <summary>
        /// This seek takes a signed value, so it can move in either direction, while the absolute
        /// seek takes an unsigned one.
        /// </summary>
        Task SeekSecondRelative(int aValue);
        Task SetRepeat(bool aValue);
        Task SetShuffle(bool aValue);
    }
}
