/*
 * A fixed list of presets that answers paged reads from an array copied at construction, so later
 * changes to the source sequence do not show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A device's list as it stood at one moment, read from memory.
    /// </summary>
    public class MediaPresetsSnapshot : IMediaClientSnapshot<IMediaPreset>
    {
        private readonly IMediaPreset[] iPresets;

        public MediaPresetsSnapshot(IEnumerable<IMediaPreset> aPresets)
        {
            iPresets = aPresets.ToArray();
        }

        public uint Total => (uint)iPresets.Length;

        /// <summary>
        /// No alphabetical index is offered.
        /// </summary>
        public IEnumerable<uint> Alpha => null;

        public void Read(CancellationToken aCancellationToken, uint aIndex, uint aCount, Action<IEnumerable<IMediaPreset>> aCallback)
        {
            // Pages by position: index 2 and count 3 over five presets gives presets 2 to 4, and
            // an index at or past Total gives an empty page. The callback runs before Read
            // returns.
            aCallback(iPresets.Skip((int)aIndex).Take((int)aCount).ToArray());
        }
    }
}
