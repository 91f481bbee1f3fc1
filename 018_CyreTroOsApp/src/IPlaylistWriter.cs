using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Writes one device's playlist: each insert gives the new track's identifier, and can start it playing.
    /// </summary>
    public interface IPlaylistWriter
    {
        uint TracksMax { get; }

        Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aAfterId, string aUri, IMediaMetadata aMetadata, bool aPlay);
        Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata, bool aPlay);
        Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata, bool aPlay);
        Task MakeRoomForInsert(uint aCount);
        Task Delete(IMediaPresetIdentifier aId);
        Task DeleteAll();
    }
}
