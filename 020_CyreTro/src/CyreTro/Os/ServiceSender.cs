using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Sender services: how the room's sender presents itself, as a watchable updated
    /// on the network thread. It starts with no name.
    /// </summary>
    public abstract class ServiceSender : Service
    {
        protected readonly Watchable<ISenderMetadata> iMetadata;

        protected ServiceSender(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iMetadata = new Watchable<ISenderMetadata>(aDevice.Network, "Metadata", new SenderMetadata(string.Empty, string.Empty));
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxySender(this, aDevice);
        }

        public IWatchable<ISenderMetadata> Metadata => iMetadata;
    }
}
