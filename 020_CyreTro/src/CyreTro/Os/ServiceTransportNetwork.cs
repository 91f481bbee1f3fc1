/*
 * Binds the Transport base class to a device's UPnP proxy. Every proxy property event is routed
 * into the matching watchable, and each action becomes a Begin/End call pair wrapped in a Task.
 * The service's state changes only when the device reports back through those events, never
 * directly from an action.
 */
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Os
{
    /// <summary>
    /// Transport service of a device on the network, over its UPnP proxy.
    /// </summary>
    public class ServiceTransportNetwork : ServiceTransport
    {
        private readonly CpProxyAvCyretroOrgTransport1 iService;

        public ServiceTransportNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgTransport1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            // The handlers are set before subscribing, so the values pushed by SubscribeInitial
            // reach the watchables.
            aService.SetPropertyTransportStateChanged(iTransportState.Into(aService.PropertyTransportState));
            aService.SetPropertyRepeatChanged(iRepeat.Into(aService.PropertyRepeat));
            aService.SetPropertyShuffleChanged(iShuffle.Into(aService.PropertyShuffle));
            aService.SetPropertyCanPauseChanged(iCanPause.Into(aService.PropertyCanPause));
            aService.SetPropertyCanSeekChanged(iCanSeek.Into(aService.PropertyCanSeek));
            // The proxy's CanSkipNext and CanSkipPrevious events feed CanNext and CanPrev.
            aService.SetPropertyCanSkipNextChanged(iCanNext.Into(aService.PropertyCanSkipNext));
            aService.SetPropertyCanSkipPreviousChanged(iCanPrev.Into(aService.PropertyCanSkipPrevious));
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override Task Play() => CpProxyTasks.Action(iService.BeginPlay, iService.EndPlay);
        public override Task Pause() => CpProxyTasks.Action(iService.BeginPause, iService.EndPause);
        public override Task Stop() => CpProxyTasks.Action(iService.BeginStop, iService.EndStop);
        /// <summary>
        /// Previous and Next map to the device's SkipPrevious and SkipNext actions.
        /// </summary>
        public override Task Previous() => CpProxyTasks.Action(iService.BeginSkipPrevious, iService.EndSkipPrevious);
        public override Task Next() => CpProxyTasks.Action(iService.BeginSkipNext, iService.EndSkipNext);
        public override Task SeekSecondAbsolute(uint aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondAbsolute(aValue, c), iService.EndSeekSecondAbsolute);
        public override Task SeekSecondRelative(int aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondRelative(aValue, c), iService.EndSeekSecondRelative);
        public override Task SetRepeat(bool aValue) => CpProxyTasks.Action(c => iService.BeginSetRepeat(aValue, c), iService.EndSetRepeat);
        public override Task SetShuffle(bool aValue) => CpProxyTasks.Action(c => iService.BeginSetShuffle(aValue, c), iService.EndSetShuffle);

        public override void Dispose()
        {
            // The base is disposed first, then the proxy that it owns.
            base.Dispose();
            iService.Dispose();
        }
    }
}
