/*
 * Gives access to a single standard room.
 */
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public interface IModelRoom
    {
        IStandardRoom Room { get; }
    }
}
