/*
 * Feeds the base class's three watchables from the UPnP proxy's change callbacks, each rebuilding
 * its value from the proxy's current properties. Subscribing follows the base class's count of
 * open proxies.
 */
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Info service of a device on the network, over its UPnP proxy. Metadata and metatext come
    /// as serialized media data; an empty value is reported as disabled.
    /// </summary>
    public class ServiceInfoNetwork : ServiceInfo
    {
        private readonly CpProxyAvCyretroOrgInfo1 iService;

        public ServiceInfoNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgInfo1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            aService.SetPropertyMetadataChanged(iMetadata.Into(() => new InfoMetadata(Read(aService.PropertyMetadata()))));
            aService.SetPropertyMetatextChanged(iMetatext.Into(() => new InfoMetatext(Read(aService.PropertyMetatext()))));
            // Details are rebuilt from all six properties on any property change, so one changed
            // value reports the whole set again.
            aService.SetPropertyChanged(iDetails.Into(() => new InfoDetails(true, aService.PropertyDuration(), aService.PropertyBitRate(),
                aService.PropertyBitDepth(), aService.PropertySampleRate(), aService.PropertyLossless(), aService.PropertyCodecName())));
        }

        private IMediaMetadata Read(string aValue)
        {
            // Null matches the disabled value the base class starts with.
            return string.IsNullOrEmpty(aValue) ? null : Device.Network.TagManager.DeserializeDatum(aValue);
        }

        /// <summary>
        /// The base class starts this only for the first proxy and hands proxies out once it
        /// completes.
        /// </summary>
        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override void Dispose()
        {
            // Base disposal runs first so open proxies close, and unsubscribe, while the UPnP
            // proxy is still usable.
            base.Dispose();
            iService.Dispose();
        }
    }
}
