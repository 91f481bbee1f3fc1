using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Receiver service, which plays the stream of another room's sender.
    /// </summary>
    public interface IProxyReceiver : IProxy
    {
        IWatchable<string> TransportState { get; }
        /// <summary>
        /// The sender it is set to play; its Uri is empty when none.
        /// </summary>
        IWatchable<ISenderMetadata> Sender { get; }

        Task Play();
        Task Stop();
        Task SetSender(ISenderMetadata aSender);
    }
}
