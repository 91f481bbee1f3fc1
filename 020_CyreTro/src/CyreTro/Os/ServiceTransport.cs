/*
 * Holds the state every Transport service shares, as watchables on the device's network: the
 * transport state, repeat and shuffle flags, and what the current source allows. Mock or network
 * subclasses update those watchables and implement the abstract actions, each returning a Task.
 * OnCreate hands out a ProxyTransport over this service.
 */
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Transport services: the state of whichever source is playing and what it
    /// allows, as watchables updated on the network thread, and the actions subclasses carry out.
    /// </summary>
    public abstract class ServiceTransport : Service
    {
        protected readonly Watchable<string> iTransportState;
        protected readonly Watchable<bool> iRepeat;
        protected readonly Watchable<bool> iShuffle;
        protected readonly Watchable<bool> iCanPause;
        protected readonly Watchable<bool> iCanSeek;
        protected readonly Watchable<bool> iCanNext;
        protected readonly Watchable<bool> iCanPrev;

        protected ServiceTransport(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            // Until a subclass updates them, the state reads "Stopped" and every flag reads false,
            // so nothing is offered before the first real values arrive.
            iTransportState = new Watchable<string>(aDevice.Network, "TransportState", "Stopped");
            iRepeat = new Watchable<bool>(aDevice.Network, "Repeat", false);
            iShuffle = new Watchable<bool>(aDevice.Network, "Shuffle", false);
            iCanPause = new Watchable<bool>(aDevice.Network, "CanPause", false);
            iCanSeek = new Watchable<bool>(aDevice.Network, "CanSeek", false);
            iCanNext = new Watchable<bool>(aDevice.Network, "CanNext", false);
            iCanPrev = new Watchable<bool>(aDevice.Network, "CanPrev", false);
        }

        /// <summary>
        /// Each proxy is a new ProxyTransport over this one service, so all proxies share the same
        /// watchables.
        /// </summary>
        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyTransport(this, aDevice);
        }

        public IWatchable<string> TransportState => iTransportState;
        public IWatchable<bool> Repeat => iRepeat;
        public IWatchable<bool> Shuffle => iShuffle;
        public IWatchable<bool> CanPause => iCanPause;
        public IWatchable<bool> CanSeek => iCanSeek;
        public IWatchable<bool> CanNext => iCanNext;
        public IWatchable<bool> CanPrev => iCanPrev;

        /// <summary>
        /// The actions only return Tasks; any change they cause shows up through the watchables
        /// above.
        /// </summary>
        public abstract Task Play();
        public abstract Task Pause();
        public abstract Task Stop();
        public abstract Task Previous();
        public abstract Task Next();
        public abstract Task SeekSecondAbsolute(uint aValue);
        public abstract Task SeekSecondRelative(int aValue);
        public abstract Task SetRepeat(bool aValue);
        public abstract Task SetShuffle(bool aValue);
    }
}
