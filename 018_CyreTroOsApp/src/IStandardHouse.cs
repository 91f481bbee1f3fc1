using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The rooms of the house, built from the topology's rooms, and what the house as a whole offers.
    /// </summary>
    public interface IStandardHouse
    {
        ITopologyNetwork Network { get; }
        /// <summary>
        /// The rooms to show, ordered by name: every room but those whose only group is a static
        /// zone receiver.
        /// </summary>
        IWatchableOrdered<IStandardRoom> Rooms { get; }
        /// <summary>
        /// Every room, ordered by name.
        /// </summary>
        IWatchableOrdered<IStandardRoom> RoomsAvailable { get; }
        /// <summary>
        /// True when one room can send to another.
        /// </summary>
        IWatchable<bool> HasMultiroom { get; }
        IWatchable<IEnumerable<ITopologyRegistration>> Registrations { get; }
    }
}
