/*
 * Passes playlist edits straight to the proxy playlist and adds one step to the three insert
 * calls. When aPlay is set, after the insert completes it queues selecting the topology source on
 * the watchable thread and seeks the playlist to the new track's id. Each insert's task completes
 * with the id of the inserted track, after the seek when playing.
 */
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Writes the playlist of a Playlist source's device. Playing an inserted track selects the
    /// source first.
    /// </summary>
    internal class PlaylistWriter : IPlaylistWriter
    {
        private readonly IWatchableThread iThread;
        private readonly ITopologySource iSource;
        private readonly IProxyPlaylist iPlaylist;

        public PlaylistWriter(IWatchableThread aThread, ITopologySource aSource, IProxyPlaylist aPlaylist)
        {
            iThread = aThread;
            iSource = aSource;
            iPlaylist = aPlaylist;
        }

        public uint TracksMax => iPlaylist.TracksMax;

        public Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aAfterId, string aUri, IMediaMetadata aMetadata, bool aPlay)
            => Played(iPlaylist.Insert(aAfterId, aUri, aMetadata), aPlay);

        public Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata, bool aPlay)
            => Played(iPlaylist.InsertNext(aUri, aMetadata), aPlay);

        public Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata, bool aPlay)
            => Played(iPlaylist.InsertEnd(aUri, aMetadata), aPlay);

        public Task MakeRoomForInsert(uint aCount) => iPlaylist.MakeRoomForInsert(aCount);
        public Task Delete(IMediaPresetIdentifier aId) => iPlaylist.Delete(aId);
        public Task DeleteAll() => iPlaylist.DeleteAll();

        private async Task<IMediaPresetIdentifier> Played(Task<IMediaPresetIdentifier> aInsert, bool aPlay)
        {
            // A failed insert rethrows here, so neither the select nor the seek happens.
            IMediaPresetIdentifier id = await aInsert;
            if (aPlay)
            {
                // The select is only queued here; the seek that follows does not wait for it.
                iThread.Schedule(() => iSource.Select());
                await iPlaylist.SeekId(id);
            }
            return id;
        }
    }
}
