using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Receiver services: the state of the stream received from a sender, and the
    /// actions subclasses carry out.
    /// </summary>
    public abstract class ServiceReceiver : Service
    {
        protected readonly Watchable<string> iTransportState;
        protected readonly Watchable<ISenderMetadata> iSender;

        protected ServiceReceiver(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iTransportState = new Watchable<string>(aDevice.Network, "TransportState", "Stopped");
            iSender = new Watchable<ISenderMetadata>(aDevice.Network, "Sender", new SenderMetadata(string.Empty, string.Empty));
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyReceiver(this, aDevice);
        }

        public IWatchable<string> TransportState => iTransportState;
        public IWatchable<ISenderMetadata> Sender => iSender;

        public abstract Task Play();
        public abstract Task Stop();
        public abstract Task SetSender(ISenderMetadata aSender);
    }
}
