/*
 * Keeps a network device's playlist in step with its UPnP proxy. Transport state, repeat and
 * shuffle go straight into their watchables. A new id is applied through Schedule and then
 * Changed. A new id array starts ReadTracks, which reads the listed tracks, parses them and then
 * calls Changed. Actions map one to one onto the proxy's Begin and End pairs, and inserts are
 * placed after a given track id. The watchables change only when the device reports back.
 */
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Playlist service of a device on the network, over its UPnP proxy. Each change of the id
    /// array reads the tracks again; where the track playing stands, and what comes next, follow
    /// from the list and the id.
    /// </summary>
    public class ServicePlaylistNetwork : ServicePlaylist
    {
        private readonly CpProxyAvCyretroOrgPlaylist1 iService;
        private readonly MediaPresetList iTracks;

        public ServicePlaylistNetwork(IInjectorDevice aDevice, CpProxyAvCyretroOrgPlaylist1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            iTracks = new MediaPresetList(aDevice.Network);
            aService.SetPropertyTransportStateChanged(iTransportState.Into(aService.PropertyTransportState));
            aService.SetPropertyRepeatChanged(iRepeat.Into(aService.PropertyRepeat));
            aService.SetPropertyShuffleChanged(iShuffle.Into(aService.PropertyShuffle));
            aService.SetPropertyIdChanged(() =>
            {
                // The id is read as the event fires, so the scheduled update applies that exact
                // value.
                uint id = aService.PropertyId();
                Schedule(() => { iId.Update(id); Changed(); });
            });
            // ReadTracks starts a new read each time the array changes.
            aService.SetPropertyIdArrayChanged(ReadTracks);
            aService.SetPropertyChanged(() =>
            {
                // These fixed values are read again whenever the proxy reports a property change.
                TracksMax = aService.PropertyTracksMax();
                ProtocolInfo = aService.PropertyProtocolInfo();
            });
        }

        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iTracks.Snapshot;

        private void ReadTracks()
        {
            // The request uses the array that started this read, not a later one.
            string ids = iService.PropertyIdArray();
            AddTask(CpProxyTasks.Action(c => iService.BeginReadList(ids, c), iService.EndReadList).ContinueWith(t => Schedule(() =>
            {
                // On failure the message is logged and the track list keeps its last value.
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    // Selecting a parsed track seeks to it on the device.
                    iTracks.Update(MediaPresetList.Parse(t.Result, Device.Network.TagManager, p => SeekId(p)));
                    Changed();
                }
                else
                {
                    Write("Playlist: failed to read the tracks: " + t.Exception.InnerException.Message);
                }
            })));
        }

        /// <summary>
        /// Unlike the mock, this does not republish the list. It only places the current id in it:
        /// with track ids 5, 7 and 9 and id 7, the index is 1 and the next track is 9, while an id
        /// of 0 gives -1 and no next track.
        /// </summary>
        private void Changed()
        {
            var tracks = iTracks.Entries.ToList();
            int index = tracks.FindIndex(t => t.TrackId == iId.Value);
            iTracks.Update(iId.Value);
            iInfoCurrentIndex.Update(index);
            iInfoNext.Update(new InfoMetadata(index >= 0 && index + 1 < tracks.Count ? tracks[index + 1] : null));
        }

        protected override Task OnSubscribe() => iService.SubscribeInitial();
        protected override void OnUnsubscribe() => iService.Unsubscribe();

        public override Task Play() => CpProxyTasks.Action(iService.BeginPlay, iService.EndPlay);
        public override Task Pause() => CpProxyTasks.Action(iService.BeginPause, iService.EndPause);
        public override Task Stop() => CpProxyTasks.Action(iService.BeginStop, iService.EndStop);
        public override Task Previous() => CpProxyTasks.Action(iService.BeginPrevious, iService.EndPrevious);
        public override Task Next() => CpProxyTasks.Action(iService.BeginNext, iService.EndNext);
        /// <summary>
        /// Preset ids are the device's numeric track ids, held as strings.
        /// </summary>
        public override Task SeekId(IMediaPresetIdentifier aValue) => CpProxyTasks.Action(c => iService.BeginSeekId(uint.Parse(aValue.Id), c), iService.EndSeekId);
        public override Task SeekSecondAbsolute(uint aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondAbsolute(aValue, c), iService.EndSeekSecondAbsolute);
        public override Task SeekSecondRelative(int aValue) => CpProxyTasks.Action(c => iService.BeginSeekSecondRelative(aValue, c), iService.EndSeekSecondRelative);
        public override Task SetRepeat(bool aValue) => CpProxyTasks.Action(c => iService.BeginSetRepeat(aValue, c), iService.EndSetRepeat);
        public override Task SetShuffle(bool aValue) => CpProxyTasks.Action(c => iService.BeginSetShuffle(aValue, c), iService.EndSetShuffle);
        public override Task Delete(IMediaPresetIdentifier aValue) => CpProxyTasks.Action(c => iService.BeginDeleteId(uint.Parse(aValue.Id), c), iService.EndDeleteId);
        public override Task DeleteAll() => CpProxyTasks.Action(iService.BeginDeleteAll, iService.EndDeleteAll);

        /// <summary>
        /// A null identifier inserts at the start of the list.
        /// </summary>
        public override Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aMediaPreset, string aUri, IMediaMetadata aMetadata)
        {
            return Insert(aMediaPreset == null ? 0 : uint.Parse(aMediaPreset.Id), aUri, aMetadata);
        }

        /// <summary>
        /// The track goes after the current one. With nothing playing the id is 0, so it goes at
        /// the start.
        /// </summary>
        public override Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata) => Insert(iId.Value, aUri, aMetadata);
        /// <summary>
        /// Uses the last track's id, or 0 for an empty list, where the start is also the end.
        /// </summary>
        public override Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata) => Insert(iTracks.Entries.LastOrDefault()?.TrackId ?? 0, aUri, aMetadata);

        private async Task<IMediaPresetIdentifier> Insert(uint aAfterId, string aUri, IMediaMetadata aMetadata)
        {
            // The metadata goes to the device serialized as a single datum.
            string metadata = Device.Network.TagManager.SerializeDatum(new MediaDatum(aMetadata, null));
            // The device returns the id it gave the new track, and the returned track is built
            // from that id.
            uint id = await CpProxyTasks.Action(c => iService.BeginInsert(aAfterId, aUri, metadata, c), iService.EndInsert);
            return new MediaPresetTrack(0, id, aUri, aMetadata, false, p => SeekId(p));
        }

        public override async Task MakeRoomForInsert(uint aCount)
        {
            // For example, 998 tracks plus 5 new ones with TracksMax 1000 gives 3, so the first 3
            // tracks are deleted one after another. A zero or negative excess deletes nothing.
            int excess = iTracks.Entries.Count + (int)aCount - (int)TracksMax;
            // The tracks are copied before the first delete starts.
            foreach (MediaPresetTrack track in iTracks.Entries.Take(excess).ToArray())
            {
                await Delete(track);
            }
        }

        public override void Dispose()
        {
            // The proxy is disposed only after the base service.
            base.Dispose();
            iService.Dispose();
        }
    }
}
