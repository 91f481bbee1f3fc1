using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Volume services: the volume, mute and limit as watchables updated on the
    /// network thread, and the actions subclasses carry out.
    /// </summary>
    public abstract class ServiceVolume : Service
    {
        protected readonly Watchable<uint> iVolume;
        protected readonly Watchable<bool> iMute;
        protected readonly Watchable<uint> iVolumeLimit;

        protected ServiceVolume(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iVolume = new Watchable<uint>(aDevice.Network, "Volume", 0);
            iMute = new Watchable<bool>(aDevice.Network, "Mute", false);
            iVolumeLimit = new Watchable<uint>(aDevice.Network, "VolumeLimit", 0);
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyVolume(this, aDevice);
        }

        public IWatchable<uint> Volume => iVolume;
        public IWatchable<bool> Mute => iMute;
        public IWatchable<uint> VolumeLimit => iVolumeLimit;

        public abstract Task SetMute(bool aValue);
        public abstract Task VolumeInc();
        public abstract Task VolumeDec();
    }
}
