/*
 * Read-only string sequences for favourite albums, artists and tracks, one sequence each.
 */
using System.Collections.Generic;

namespace CyreTro.Qobuz
{
    public interface IFavouritesSummary
    {
        IEnumerable<string> Albums { get; }
        IEnumerable<string> Artists { get; }
        IEnumerable<string> Tracks { get; }
    }
}
