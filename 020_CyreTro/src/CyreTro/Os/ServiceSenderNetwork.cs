using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Sender service of a device on the network, over its UPnP proxy. Its metadata comes as
    /// serialized media data whose title is the sender's name.
    /// </summary>
    public class ServiceSenderNetwork : ServiceSender
    {
        private readonly CpProxyAvCyretroOrgSender1 iService;

        public ServiceSenderNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgSender1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            aService.SetPropertyMetadataChanged(iMetadata.Into(() => ReadMetadata(aService.PropertyMetadata())));
        }

        /// <summary>
        /// The sender's name and stream address from its metadata, a serialized media datum.
        /// </summary>
        internal static ISenderMetadata ReadMetadata(ITagManager aTags, string aValue)
        {
            IMediaDatum datum = string.IsNullOrEmpty(aValue) ? null : aTags.DeserializeDatum(aValue);
            return new SenderMetadata(datum?[aTags.Audio.Title]?.Value ?? string.Empty, datum?[aTags.Audio.Uri]?.Value ?? string.Empty);
        }

        private ISenderMetadata ReadMetadata(string aValue) => ReadMetadata(Device.Network.TagManager, aValue);

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override void Dispose()
        {
            base.Dispose();
            iService.Dispose();
        }
    }
}
