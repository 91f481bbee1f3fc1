using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Ralvivel.MediaEndpoint
{
    /// <summary>
    /// Reads the playlist actions off an item: the datum factory writes a tag for each action the
    /// service offers on it.
    /// </summary>
    public class RalvivelPlaylistChecker : IMediaEndpointPlaylistsChecker
    {
        private readonly ITagManager tagManager;

        public RalvivelPlaylistChecker(string serviceId, ITagManager tagManager)
        {
            ServiceId = serviceId;
            this.tagManager = tagManager;
        }

        public string ServiceId { get; }

        public bool CanAddToPlaylist(IMediaMetadata metadata) => metadata[tagManager.Playlist.AddTo] != null;

        public bool IsPlaylistThatCanBeDeleted(IMediaMetadata metadata) => metadata[tagManager.Playlist.Delete] != null;

        public bool CanItemBeRemovedFromPlaylist(IMediaMetadata item) => item[tagManager.Playlist.RemoveFrom] != null;
    }
}
