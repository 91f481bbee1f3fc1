using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Sdp (disc player) services: the transport state, play modes, the track
    /// playing and the disc's tracks, kept on the network thread, and the actions subclasses
    /// carry out. Playing a track of the snapshot is PlayTrack.
    /// </summary>
    public abstract class ServiceSdp : Service
    {
        protected readonly Watchable<string> iTransportState;
        protected readonly Watchable<bool> iRepeat;
        protected readonly Watchable<bool> iShuffle;
        protected readonly Watchable<uint> iId;
        protected readonly MediaPresetList iTracks;

        protected ServiceSdp(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iTransportState = new Watchable<string>(aDevice.Network, "TransportState", "Stopped");
            iRepeat = new Watchable<bool>(aDevice.Network, "Repeat", false);
            iShuffle = new Watchable<bool>(aDevice.Network, "Shuffle", false);
            iId = new Watchable<uint>(aDevice.Network, "Id", 0);
            iTracks = new MediaPresetList(aDevice.Network);
            iId.CreateWatcher(iTracks.Update);
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxySdp(this, aDevice);
        }

        public IWatchable<string> TransportState => iTransportState;
        public IWatchable<bool> Repeat => iRepeat;
        public IWatchable<bool> Shuffle => iShuffle;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iTracks.Snapshot;

        public abstract Task Play();
        public abstract Task Pause();
        public abstract Task Stop();
        public abstract Task Previous();
        public abstract Task Next();
        public abstract Task SeekSecondAbsolute(uint aValue);
        public abstract Task SeekSecondRelative(int aValue);
        public abstract Task SetRepeat(bool aValue);
        public abstract Task SetShuffle(bool aValue);
        protected abstract Task PlayTrack(MediaPresetTrack aTrack);
    }
}
