/*
 * Exposes a single operation that generates a snapshot of the session.
 */
namespace Kazoo.Core.Controllers
{
    public interface ISessionController
    {
        void GenerateSnapshot();
    }
}
