/*
 * Read-only playlist shape with an owner, three image lists, visibility and collaboration flags,
 * genres and a track count. Times such as CreatedAt, UpdatedAt, PublicAt, PublishedFrom and
 * PublishedTo are unsigned integers, not dates.
 */
using System.Collections.Generic;

namespace CyreTro.Qobuz
{
    public interface IPlaylist
    {
        IPlaylistOwner playlistOwner { get; }
        uint UsersCount { get; }
        List<string> Images { get; }
        /// <summary>
        /// Images, Images150 and Images300 are separate lists; nothing here ties their entries
        /// together by index.
        /// </summary>
        List<string> Images150 { get; }
        List<string> Images300 { get; }
        bool IsCollaborative { get; }
        string Description { get; }
        uint CreatedAt { get; }
        uint Duration { get; }
        uint UpdatedAt { get; }
        uint PublishedFrom { get; }
        uint PublishedTo { get; }
        List<IGenre> Genres { get; }
        uint NumberOfTracks { get; }
        uint PublicAt { get; }
        string Name { get; }
        bool IsPublic { get; }
        string Id { get; }
        bool IsFeatured { get; }
        List<string> PlaylistHeaderImages { get; }
    }
}
