/*
 * The read-only owner of a playlist, given as a uint id and a display name.
 */
namespace CyreTro.Qobuz
{
    public interface IPlaylistOwner
    {
        uint Id { get; }
        string Name { get; }
    }
}
