using System.Collections.Generic;

using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// Picks the source, among a room's sources, whose device is checked for the service; null
    /// when none fits.
    /// </summary>
    public delegate ITopologySource SourceSelectionPolicyDelegate(IEnumerable<ITopologySource> sources);
}
