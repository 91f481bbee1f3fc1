using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    // CpTopology6
    // New in version 6:
    //   "Rooms" changed from ITopology4Groups to ITopologyRooms.

    public interface ITopology6
    {
        /// <summary>
        /// List of available rooms containing the device(s) this topology connects to.
        /// </summary>
        IWatchableUnordered<ITopologyRoom> Rooms { get; }
        /// <summary>
        /// List of stream masters available in the rooms this topology connects to.
        /// </summary>
        ITopologyNetwork Network { get; }
    }
}
