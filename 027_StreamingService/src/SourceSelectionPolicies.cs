using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// Source selector for device capabilities.
    /// </summary>
    public static class SourceSelectionPolicies
    {
        /// <summary>
        /// Return the first playlist source in the supplied collection.
        /// </summary>
        /// <param name="sourceList"></param>
        /// <returns></returns>
        public static ITopologySource PlaylistSourceRequired(IEnumerable<ITopologySource> sourceList)
        {
            // Null input yields null, the same as finding no match; hidden sources are never
            // chosen, and ordering by name makes the pick stable whatever order the room lists
            // them in.
            return sourceList?.Where(s => (s.Visible && s.IsPlaylistSource()))
                .OrderBy(s => s.Name).FirstOrDefault();
        }

        /// <summary>
        /// return the first radio source in the supplied collection.
        /// </summary>
        /// <param name="sourceList"></param>
        /// <returns></returns>
        public static ITopologySource RadioSourceRequired(IEnumerable<ITopologySource> sourceList)
        {
            // Same rule as the playlist policy: visible radio sources only, lowest name first,
            // null when none match or the input is null.
            return sourceList?.Where(s => (s.Visible && s.IsRadioSource())).OrderBy(s => s.Name).FirstOrDefault();
        }
    }
}
