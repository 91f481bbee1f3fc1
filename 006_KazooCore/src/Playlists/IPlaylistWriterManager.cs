/*
 * Returns the playlist writer for a given standard room.
 */
using CyreTro.Os.App;

namespace Kazoo.Core.Playlists
{
    public interface IPlaylistWriterManager
    {
        IKazooPlaylistWriter GetWriter(IStandardRoom aStandardRoom);
    }
}
