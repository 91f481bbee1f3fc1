using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    // CpTopology5
    // New in version 5:
    //   Room service.
    //     Result of moving Rooms collection from topology service to new room service.
    //   Network service.
    //     Result of moving Network stream collection to network service.
    //   Groups.
    //     Rooms no longer contain list of groups, but rather groups contain room they belong to.
    //     NOTE: Groups and Topology4 service interfaces still appear to reference rooms as in previous topology service.

    public interface ITopology5
    {
        /// <summary>
        /// List of available rooms containing the device(s) this topology connects to.
        /// </summary>
        IWatchableUnordered<ITopology5Room> Rooms { get; }
        /// <summary>
        /// List of stream masters available in the rooms this topology connects to.
        /// </summary>
        ITopologyNetwork Network { get; }
    }

    /// <summary>
    /// A room is the unit that standby applies to: group services are active only while the room is
    /// out of standby, so standby changes affect every group the room holds.
    /// </summary>
    public interface ITopology5Room
    {
        /// <summary>
        /// Identifier for this room. In the current implementation, the same as Name().
        /// Users shouldn't assume this will always be the case.
        /// Name maybe held in Unicode etc., Id is slightly more likely to be ASCII so less likely
        /// to get messed up by transit through bits of software with screwy text encoding.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Name of this room.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Geographical position of this room i.e. Kitchen, Lounge, Main Bedroom, etc.
        /// </summary>
        string Location { get; }
        /// <summary>
        /// Avatar (a 256x256 image of the product or its packaging).
        /// </summary>
        string ProductImageUri { get; }
        /// <summary>
        /// List of groups in this room (that are available for use).
        /// Services used by given groups are only active whilst the room is not in standby.
        /// </summary>
        IWatchableUnordered<ITopology4Group> Groups { get; }

        /// <summary>
        /// Switch this room to or from standby.
        /// </summary>
        void SetStandby(bool aValue);
    }
}
