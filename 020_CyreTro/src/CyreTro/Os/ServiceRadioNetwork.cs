/*
 * Keeps a network device's radio state in step with its UPnP proxy. Transport state and id are
 * copied into the base watchables. A new id array starts ReadPresets, which reads those presets
 * and parses them into iPresets. Each parsed preset plays through PlayPreset. Actions map onto the
 * proxy's Begin and End pairs.
 */
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Os
{
    /// <summary>
    /// Radio service of a device on the network, over its UPnP proxy. Each change of the id
    /// array reads the presets again.
    /// </summary>
    public class ServiceRadioNetwork : ServiceRadio
    {
        private readonly CpProxyAvCyretroOrgRadio1 iService;

        public ServiceRadioNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgRadio1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            aService.SetPropertyTransportStateChanged(iTransportState.Into(aService.PropertyTransportState));
            aService.SetPropertyIdChanged(iId.Into(aService.PropertyId));
            aService.SetPropertyIdArrayChanged(ReadPresets);
        }

        private void ReadPresets()
        {
            // The request uses the array that started this read.
            string ids = iService.PropertyIdArray();
            AddTask(CpProxyTasks.Action(c => iService.BeginReadList(ids, c), iService.EndReadList).ContinueWith(t => Schedule(() =>
            {
                // On failure the message is logged and the presets keep their last value.
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    // Selecting a parsed preset calls PlayPreset.
                    iPresets.Update(MediaPresetList.Parse(t.Result, Device.Network.TagManager, PlayPreset));
                }
                else
                {
                    Write("Radio: failed to read the presets: " + t.Exception.InnerException.Message);
                }
            })));
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override Task Play() => CpProxyTasks.Action(iService.BeginPlay, iService.EndPlay);
        public override Task Pause() => CpProxyTasks.Action(iService.BeginPause, iService.EndPause);
        public override Task Stop() => CpProxyTasks.Action(iService.BeginStop, iService.EndStop);
        public override Task SeekSecondAbsolute(uint aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondAbsolute(aValue, c), iService.EndSeekSecondAbsolute);
        public override Task SeekSecondRelative(int aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondRelative(aValue, c), iService.EndSeekSecondRelative);

        public override Task SetChannel(string aUri, IMediaMetadata aMetadata)
        {
            // The channel metadata goes to the device serialized as a single datum.
            string metadata = Device.Network.TagManager.SerializeDatum(new MediaDatum(aMetadata, null));
            return CpProxyTasks.Action(c => iService.BeginSetChannel(aUri, metadata, c), iService.EndSetChannel);
        }

        protected override async Task PlayPreset(MediaPresetTrack aPreset)
        {
            // SetId must finish before Play is sent, so that the new preset is the one that plays.
            // If SetId fails, the await throws and Play is not sent.
            await CpProxyTasks.Action(c => iService.BeginSetId(aPreset.TrackId, aPreset.Uri, c), iService.EndSetId);
            await Play();
        }

        public override void Dispose()
        {
            // The proxy is disposed only after the base service.
            base.Dispose();
            iService.Dispose();
        }
    }
}
