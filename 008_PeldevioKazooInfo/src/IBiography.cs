/*
 * Exposes the text of an artist biography, whatever field a source draws it from.
 */
namespace Peldevio.Kazoo.Info
{
    public interface IBiography
    {
        string Text { get; }
    }
}
