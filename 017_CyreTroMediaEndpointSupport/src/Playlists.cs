/*
 * Declares playlist editing for a streaming service. The checker answers synchronous yes/no
 * questions about metadata, while the main interface performs asynchronous create, modify, clear,
 * delete, add, remove and move operations, and both carry a ServiceId. Most operations return a
 * response object, but DeletePlaylist returns only a bool.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IMediaEndpointPlaylistsChecker
    {
        string ServiceId { get; }
        bool CanAddToPlaylist(IMediaMetadata metadata);
        bool IsPlaylistThatCanBeDeleted(IMediaMetadata metadata);
        bool CanItemBeRemovedFromPlaylist(IMediaMetadata item);
    }
    
    public interface IMediaEndpointPlaylists
    {
        string ServiceId { get; }
        
        /// <summary>
        /// Receives the item to be added, so the list can depend on it, and is the only method here
        /// that accepts cancellation.
        /// </summary>
        Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken);

        Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation);
        Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd);

        Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation);

        Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist);

        Task<bool> DeletePlaylist(IMediaDatum playlist);

        Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd);
        /// <summary>
        /// Overload taking an int afterIndex, like MovePlaylistItems.
        /// </summary>
        Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex);

        Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove);

        Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex);
    }

    /// <summary>
    /// Common shape for results: a success flag and the resulting datum.
    /// </summary>
    public interface IPlaylistResponse
    {
        bool Success { get; }
        IMediaDatum Response { get; }
    }
}
