using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A group at the top of a room's tree, with the sources of the groups that play through it in
    /// place of the sources they feed.
    /// </summary>
    public interface ITopologyRoot : ITopologyGroup
    {
        IEnumerable<ITopologySource> Sources { get; }
    }
}
