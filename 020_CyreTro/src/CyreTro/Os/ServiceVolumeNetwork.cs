/*
 * Binds the Volume base class to a device's UPnP proxy. The Volume, Mute and VolumeLimit events
 * are routed into the base watchables. Only SetMute, VolumeInc and VolumeDec are forwarded as
 * actions, so the volume itself is always moved step by step.
 */
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Os
{
    /// <summary>
    /// Volume service of a device on the network, over its UPnP proxy.
    /// </summary>
    public class ServiceVolumeNetwork : ServiceVolume
    {
        private readonly CpProxyAvCyretroOrgVolume1 iService;

        public ServiceVolumeNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgVolume1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            // The handlers are set before subscribing, so the values from SubscribeInitial are
            // caught.
            aService.SetPropertyVolumeChanged(iVolume.Into(aService.PropertyVolume));
            aService.SetPropertyMuteChanged(iMute.Into(aService.PropertyMute));
            aService.SetPropertyVolumeLimitChanged(iVolumeLimit.Into(aService.PropertyVolumeLimit));
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override Task SetMute(bool aValue) => CpProxyTasks.Action(c => iService.BeginSetMute(aValue, c), iService.EndSetMute);
        public override Task VolumeInc() => CpProxyTasks.Action(iService.BeginVolumeInc, iService.EndVolumeInc);
        public override Task VolumeDec() => CpProxyTasks.Action(iService.BeginVolumeDec, iService.EndVolumeDec);

        public override void Dispose()
        {
            // The base is disposed first, then the proxy that it owns.
            base.Dispose();
            iService.Dispose();
        }
    }
}
