/*
 * Holds a playlist's transport and play-mode state as named watchables, which subclasses update
 * and readers observe, and declares the actions each subclass carries out. OnCreate gives each
 * device a ProxyPlaylist over this service. An id of 0 and an index of -1 are the starting values
 * for no current track. Dispose releases the base service first and then every watchable it
 * created.
 */
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Playlist services: the transport and play-mode state as watchables updated on
    /// the network thread, and the actions subclasses carry out.
    /// </summary>
    public abstract class ServicePlaylist : Service
    {
        /// <summary>
        /// Id of the current track; 0 means none, and ServicePlaylistMock relies on that to decide
        /// whether anything is playing.
        /// </summary>
        protected Watchable<uint> iId;
        /// <summary>
        /// Position of the current track in the list, or -1 when the id is not in it.
        /// </summary>
        protected Watchable<int> iInfoCurrentIndex;
        /// <summary>
        /// An InfoMetadata built from null stands for no next track.
        /// </summary>
        protected Watchable<IInfoMetadata> iInfoNext;
        protected Watchable<string> iTransportState;
        protected Watchable<bool> iRepeat;
        protected Watchable<bool> iShuffle;

        /// <summary>
        /// Nothing is playing, and there is no next track, until the subclass reports the device's
        /// state.
        /// </summary>
        protected ServicePlaylist(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iId = new Watchable<uint>(aDevice.Network, "Id", 0);
            iInfoCurrentIndex = new Watchable<int>(aDevice.Network, "InfoCurrentIndex", -1);
            iInfoNext = new Watchable<IInfoMetadata>(aDevice.Network, "InfoNext", new InfoMetadata(null));
            iTransportState = new Watchable<string>(aDevice.Network, "TransportState", string.Empty);
            iRepeat = new Watchable<bool>(aDevice.Network, "Repeat", false);
            iShuffle = new Watchable<bool>(aDevice.Network, "Shuffle", false);
        }

        /// <summary>
        /// Each device gets its own proxy, which reads its state from this one service.
        /// </summary>
        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyPlaylist(this, aDevice);
        }

        public IWatchable<uint> Id => iId;
        public IWatchable<int> InfoCurrentIndex => iInfoCurrentIndex;
        public IWatchable<IInfoMetadata> InfoNext => iInfoNext;
        public IWatchable<string> TransportState => iTransportState;
        public IWatchable<bool> Repeat => iRepeat;
        public IWatchable<bool> Shuffle => iShuffle;

        /// <summary>
        /// The mock and the network subclasses both use this as the capacity when they make room
        /// for inserts.
        /// </summary>
        public uint TracksMax { get; protected set; }
        public string ProtocolInfo { get; protected set; }

        /// <summary>
        /// Subclasses publish the track list here, so each one supplies its own source.
        /// </summary>
        public abstract IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }

        public abstract Task Play();
        public abstract Task Pause();
        public abstract Task Stop();
        public abstract Task Previous();
        public abstract Task Next();
        public abstract Task SeekId(IMediaPresetIdentifier aValue);
        public abstract Task SeekSecondAbsolute(uint aValue);
        public abstract Task SeekSecondRelative(int aValue);
        public abstract Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aMediaPreset, string aUri, IMediaMetadata aMetadata);
        public abstract Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata);
        public abstract Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata);
        public abstract Task MakeRoomForInsert(uint aCount);
        public abstract Task Delete(IMediaPresetIdentifier aValue);
        public abstract Task DeleteAll();
        public abstract Task SetRepeat(bool aValue);
        public abstract Task SetShuffle(bool aValue);

        /// <summary>
        /// The base is disposed before the watchables, which are no longer needed after that.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            iId.Dispose();
            iInfoCurrentIndex.Dispose();
            iInfoNext.Dispose();
            iTransportState.Dispose();
            iRepeat.Dispose();
            iShuffle.Dispose();
        }
    }
}
