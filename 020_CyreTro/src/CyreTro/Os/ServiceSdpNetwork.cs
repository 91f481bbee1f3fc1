/*
 * Binds the Sdp base class to a device's UPnP proxy. Proxy property events are routed into the
 * base watchables. The track list is fetched again on every change of the id array. Each action is
 * forwarded as a Begin/End call pair wrapped in a Task.
 */
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Os
{
    /// <summary>
    /// Sdp service of a device on the network, over its UPnP proxy. Each change of the id array
    /// (a disc put in or taken out) reads the tracks again.
    /// </summary>
    public class ServiceSdpNetwork : ServiceSdp
    {
        /// <summary>
        /// This proxy is owned here and disposed along with the service.
        /// </summary>
        private readonly CpProxyAvCyretroOrgSdp1 iService;

        /// <summary>
        /// The handlers are set before subscribing, so the first values pushed by SubscribeInitial
        /// already reach the watchables.
        /// </summary>
        public ServiceSdpNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgSdp1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            aService.SetPropertyTransportStateChanged(iTransportState.Into(aService.PropertyTransportState));
            aService.SetPropertyRepeatChanged(iRepeat.Into(aService.PropertyRepeat));
            aService.SetPropertyShuffleChanged(iShuffle.Into(aService.PropertyShuffle));
            aService.SetPropertyIdChanged(iId.Into(aService.PropertyId));
            aService.SetPropertyIdArrayChanged(ReadTracks);
        }

        /// <summary>
        /// Runs on each id-array event. It reads the list for the ids current at that moment and
        /// applies the result through Schedule.
        /// </summary>
        private void ReadTracks()
        {
            // The ids are captured now, so the ReadList request asks for exactly the array that
            // raised this event.
            string ids = iService.PropertyIdArray();
            AddTask(CpProxyTasks.Action(c => iService.BeginReadList(ids, c), iService.EndReadList).ContinueWith(t => Schedule(() =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    iTracks.Update(MediaPresetList.Parse(t.Result, Device.Network.TagManager, PlayTrack));
                }
                else
                {
                    // When the read fails, only a message is written and iTracks keeps its
                    // previous list.
                    Write("Sdp: failed to read the tracks: " + t.Exception.InnerException.Message);
                }
            })));
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override Task Play() => CpProxyTasks.Action(iService.BeginPlay, iService.EndPlay);
        public override Task Pause() => CpProxyTasks.Action(iService.BeginPause, iService.EndPause);
        public override Task Stop() => CpProxyTasks.Action(iService.BeginStop, iService.EndStop);
        public override Task Previous() => CpProxyTasks.Action(iService.BeginPrevious, iService.EndPrevious);
        public override Task Next() => CpProxyTasks.Action(iService.BeginNext, iService.EndNext);
        public override Task SeekSecondAbsolute(uint aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondAbsolute(aValue, c), iService.EndSeekSecondAbsolute);
        public override Task SeekSecondRelative(int aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondRelative(aValue, c), iService.EndSeekSecondRelative);
        public override Task SetRepeat(bool aValue) => CpProxyTasks.Action(c => iService.BeginSetRepeat(aValue, c), iService.EndSetRepeat);
        public override Task SetShuffle(bool aValue) => CpProxyTasks.Action(c => iService.BeginSetShuffle(aValue, c), iService.EndSetShuffle);
        /// <summary>
        /// Playing a chosen track is a SeekId on the device with that track's TrackId.
        /// </summary>
        protected override Task PlayTrack(MediaPresetTrack aTrack) => CpProxyTasks.Action(c => iService.BeginSeekId(aTrack.TrackId, c), iService.EndSeekId);

        public override void Dispose()
        {
            // The base is disposed first, then the proxy that feeds its watchables.
            base.Dispose();
            iService.Dispose();
        }
    }
}
