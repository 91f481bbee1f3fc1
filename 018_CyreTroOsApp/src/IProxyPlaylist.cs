using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Playlist service: its transport, its play modes and its track list.
    /// </summary>
    public interface IProxyPlaylist : IProxy
    {
        /// <summary>
        /// The id of the track playing, 0 when none.
        /// </summary>
        IWatchable<uint> Id { get; }
        IWatchable<int> InfoCurrentIndex { get; }
        /// <summary>
        /// The track after the one playing; disabled when there is none.
        /// </summary>
        IWatchable<IInfoMetadata> InfoNext { get; }
        IWatchable<string> TransportState { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> Shuffle { get; }
        uint TracksMax { get; }
        string ProtocolInfo { get; }
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task Previous();
        Task Next();
        Task SeekId(IMediaPresetIdentifier aValue);
        Task SeekSecondAbsolute(uint aValue);
        Task SeekSecondRelative(int aValue);
        /// <summary>
        /// Inserts the track after aMediaPreset and gives the new track's identifier.
        /// </summary>
        Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aMediaPreset, string aUri, IMediaMetadata aMetadata);
        Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata);
        Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata);
        /// <summary>
        /// Deletes tracks from the start of the list until aCount more fit within TracksMax.
        /// </summary>
        Task MakeRoomForInsert(uint aCount);
        Task Delete(IMediaPresetIdentifier aValue);
        Task DeleteAll();
        Task SetRepeat(bool aValue);
        Task SetShuffle(bool aValue);
    }
}
