/*
 * Holds all browsable tiles, the enabled tiles in order, and a selected tile that may be absent
 * and is changed through Select.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public interface IStandardTiles
    {
        IEnumerable<IBrowsableTile> Tiles { get; }
        IWatchableOrdered<ITile> EnabledTiles { get; }
        IWatchable<INullableValue<IBrowsableTile>> SelectedTile { get; }
        void Select(ITile aTile);
    }
}
