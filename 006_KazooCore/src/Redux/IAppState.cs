/*
 * Application state that carries a version number.
 */
namespace Kazoo.Core.Redux
{
    public interface IAppState
    {
        uint Version { get; }
    }
}
