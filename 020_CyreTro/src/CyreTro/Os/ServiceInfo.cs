using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Info services: the playing track's metadata, text and coding as watchables
    /// updated on the network thread. All three start disabled.
    /// </summary>
    public abstract class ServiceInfo : Service
    {
        protected readonly Watchable<IInfoMetadata> iMetadata;
        protected readonly Watchable<IInfoMetatext> iMetatext;
        protected readonly Watchable<IInfoDetails> iDetails;

        protected ServiceInfo(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iMetadata = new Watchable<IInfoMetadata>(aDevice.Network, "Metadata", new InfoMetadata(null));
            iMetatext = new Watchable<IInfoMetatext>(aDevice.Network, "Metatext", new InfoMetatext(null));
            iDetails = new Watchable<IInfoDetails>(aDevice.Network, "Details", InfoDetails.Disabled);
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyInfo(this, aDevice);
        }

        public IWatchable<IInfoMetadata> Metadata => iMetadata;
        public IWatchable<IInfoMetatext> Metatext => iMetatext;
        public IWatchable<IInfoDetails> Details => iDetails;
    }
}
