using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Radio services: the transport state, the preset playing and the presets, kept
    /// on the network thread, and the actions subclasses carry out. Playing a preset is
    /// PlayPreset.
    /// </summary>
    public abstract class ServiceRadio : Service
    {
        protected readonly Watchable<string> iTransportState;
        protected readonly Watchable<uint> iId;
        protected readonly MediaPresetList iPresets;

        protected ServiceRadio(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iTransportState = new Watchable<string>(aDevice.Network, "TransportState", "Stopped");
            iId = new Watchable<uint>(aDevice.Network, "Id", 0);
            iPresets = new MediaPresetList(aDevice.Network);
            iId.CreateWatcher(iPresets.Update);
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyRadio(this, aDevice);
        }

        public IWatchable<string> TransportState => iTransportState;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iPresets.Snapshot;

        public abstract Task Play();
        public abstract Task Pause();
        public abstract Task Stop();
        public abstract Task SeekSecondAbsolute(uint aValue);
        public abstract Task SeekSecondRelative(int aValue);
        public abstract Task SetChannel(string aUri, IMediaMetadata aMetadata);
        protected abstract Task PlayPreset(MediaPresetTrack aPreset);
    }
}
