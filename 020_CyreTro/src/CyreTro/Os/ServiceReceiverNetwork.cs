using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;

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
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override Task Play() => CpProxyTasks.Action(iService.BeginPlay, iService.EndPlay);
        public override Task Stop() => CpProxyTasks.Action(iService.BeginStop, iService.EndStop);

        public override void Dispose()
        {
            base.Dispose();
            iService.Dispose();
        }
    }
}
