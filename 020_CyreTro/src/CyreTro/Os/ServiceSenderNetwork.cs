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
            aService.SetPropertyMetadataChanged(iMetadata.Into(() => new SenderMetadata(ReadName(aService.PropertyMetadata()))));
        }

        private string ReadName(string aValue)
        {
            ITagManager tags = Device.Network.TagManager;
            return string.IsNullOrEmpty(aValue) ? string.Empty : tags.DeserializeDatum(aValue)[tags.Audio.Title]?.Value ?? string.Empty;
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override void Dispose()
        {
            base.Dispose();
            iService.Dispose();
        }
    }
}
