/*
 * Keeps a network receiver's state in step with its UPnP proxy. Transport state goes straight into
 * its watchable. Metadata passes through ServiceSenderNetwork.ReadMetadata into the sender
 * watchable. Play, Stop and SetSender map onto the proxy's Begin and End pairs.
 */
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Receiver service of a device on the network, over its UPnP proxy.
    /// </summary>
    public class ServiceReceiverNetwork : ServiceReceiver
    {
        private readonly CpProxyAvCyretroOrgReceiver1 iService;

        public ServiceReceiverNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgReceiver1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            aService.SetPropertyTransportStateChanged(iTransportState.Into(aService.PropertyTransportState));
            // Each metadata event is read through ServiceSenderNetwork.ReadMetadata with the
            // network's tag manager.
            aService.SetPropertyMetadataChanged(iSender.Into(() => ServiceSenderNetwork.ReadMetadata(aDevice.Network.TagManager, aService.PropertyMetadata())));
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override Task Play() => CpProxyTasks.Action(iService.BeginPlay, iService.EndPlay);
        public override Task Stop() => CpProxyTasks.Action(iService.BeginStop, iService.EndStop);

        /// <summary>
        /// Gives the receiver the sender's address, and its name and address as metadata.
        /// </summary>
        public override Task SetSender(ISenderMetadata aSender)
        {
            ITagManager tags = Device.Network.TagManager;
            // The datum starts with no metadata and gets only the sender's title and uri.
            var datum = new MediaDatum(null);
            datum.Add(tags.Audio.Title, aSender.Name);
            datum.Add(tags.Audio.Uri, aSender.Uri);
            string metadata = tags.SerializeDatum(datum);
            // The uri is sent twice: once as the address, and once inside the metadata.
            return CpProxyTasks.Action(c => iService.BeginSetSender(aSender.Uri, metadata, c), iService.EndSetSender);
        }

        public override void Dispose()
        {
            // The proxy is disposed only after the base service.
            base.Dispose();
            iService.Dispose();
        }
    }
}
