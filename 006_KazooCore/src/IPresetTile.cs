/*
 * A pinnable tile that can be played and reports whether it is playing.
 */
namespace Kazoo.Core
{
    public interface IPresetTile : ITile, IPinnable
    {
        bool Playing { get; }
        void Play();
    }
}
