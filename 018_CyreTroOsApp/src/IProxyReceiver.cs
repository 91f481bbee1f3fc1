using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Receiver service, which plays the stream of another room's sender.
    /// </summary>
    public interface IProxyReceiver : IProxy
    {
        IWatchable<string> TransportState { get; }

        Task Play();
        Task Stop();
    }
}
