using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Time services: the position in the playing track and its length, in seconds.
    /// </summary>
    public abstract class ServiceTime : Service
    {
        protected readonly Watchable<uint> iSeconds;
        protected readonly Watchable<uint> iDuration;

        protected ServiceTime(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iSeconds = new Watchable<uint>(aDevice.Network, "Seconds", 0);
            iDuration = new Watchable<uint>(aDevice.Network, "Duration", 0);
        }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyTime(this, aDevice);
        }

        public IWatchable<uint> Seconds => iSeconds;
        public IWatchable<uint> Duration => iDuration;
    }
}
