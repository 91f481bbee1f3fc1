/*
 * Binds the Time base class to a device's UPnP proxy: the proxy's Seconds and Duration events are
 * routed into the base watchables. It sends no actions.
 */
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Os
{
    /// <summary>
    /// Time service of a device on the network, over its UPnP proxy.
    /// </summary>
    public class ServiceTimeNetwork : ServiceTime
    {
        private readonly CpProxyAvCyretroOrgTime1 iService;

        public ServiceTimeNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgTime1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            // The handlers are set before subscribing, so the initial values from SubscribeInitial
            // are caught.
            aService.SetPropertySecondsChanged(iSeconds.Into(aService.PropertySeconds));
            aService.SetPropertyDurationChanged(iDuration.Into(aService.PropertyDuration));
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override void Dispose()
        {
            // The base is disposed first, then the proxy that it owns.
            base.Dispose();
            iService.Dispose();
        }
    }
}
