/*
 * Minimal read-only credit for a track's performer or composer: a name and a numeric id.
 */
namespace CyreTro.Qobuz
{
    public interface ITrackContributor
    {
        string Name { get; }
        long Id { get; }
    }
}
