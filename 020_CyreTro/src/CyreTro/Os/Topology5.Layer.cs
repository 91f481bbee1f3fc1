/*
 * Sorts fourth-layer groups into rooms by product room name. Each group gets a watcher on its
 * room, and each reported room moves the group with Move. Three maps hold the state: room name to
 * room, group to room, and group to room watcher. Setup and teardown both run through
 * Network.Execute, because the watcher callbacks act on this shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The fifth topology layer: the rooms, each holding the groups whose product names it. A group
    /// moves when its product's room changes, and a room goes with its last group.
    /// </summary>
    public class Topology5 : ITopology5, IUnorderedWatcher<ITopology4Group>, IDisposable
    {
        private readonly Topology4 iTopology4;
        private readonly WatchableUnordered<ITopology5Room> iRooms;
        private readonly Dictionary<string, Topology5Room> iRoomLookup;
        private readonly Dictionary<ITopology4Group, Topology5Room> iGroupRoom;
        private readonly Dictionary<ITopology4Group, IDisposable> iRoomWatchers;

        public Topology5(Topology4 aTopology4, meldaTo.ILog aLog)
        {
            iTopology4 = aTopology4;
            Network = aTopology4.Network;
            iRooms = new WatchableUnordered<ITopology5Room>(Network);
            iRoomLookup = new Dictionary<string, Topology5Room>();
            iGroupRoom = new Dictionary<ITopology4Group, Topology5Room>();
            iRoomWatchers = new Dictionary<ITopology4Group, IDisposable>();
            // Registration runs on the network thread. Each group the layer reports, including
            // ones already present, arrives through UnorderedAdd.
            Network.Execute(() => aTopology4.Groups.AddWatcher(this));
        }

        public IWatchableUnordered<ITopology5Room> Rooms => iRooms;
        public ITopologyNetwork Network { get; }

        /// <summary>
        /// No work is needed when the set opens, is initialised or closes; everything happens per
        /// group in add and remove.
        /// </summary>
        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedAdd(ITopology4Group aItem)
        {
            // Dictionary.Add throws if the same group is added twice. Every room value the watcher
            // reports, including its first, goes through Move.
            iRoomWatchers.Add(aItem, aItem.Room.CreateWatcher(room => Move(aItem, room)));
        }

        public void UnorderedRemove(ITopology4Group aItem)
        {
            // The watcher is disposed before the final Move, so a late room change cannot put the
            // group back.
            iRoomWatchers[aItem].Dispose();
            iRoomWatchers.Remove(aItem);
            Move(aItem, null);
        }

        /// <summary>
        /// Takes the group out of its room, if in one, and puts it in the named room, if any.
        /// </summary>
        private void Move(ITopology4Group aGroup, string aRoom)
        {
            // Example: a group alone in "Kitchen" that moves to "Lounge" empties Kitchen, which is
            // removed and disposed, and is then added to Lounge. Lounge is created if no room has
            // that name yet.
            Topology5Room room;
            if (iGroupRoom.TryGetValue(aGroup, out room))
            {
                iGroupRoom.Remove(aGroup);
                // room.Remove returning true drops the room from the lookup and the public set
                // before disposing it.
                if (room.Remove(aGroup))
                {
                    iRoomLookup.Remove(room.Name);
                    iRooms.Remove(room);
                    room.Dispose();
                }
            }
            if (aRoom != null)
            {
                bool created = !iRoomLookup.TryGetValue(aRoom, out room);
                if (created)
                {
                    // A new room takes its image from the first group that creates it.
                    room = new Topology5Room(Network, aRoom, aGroup.ProductImageUri);
                    iRoomLookup.Add(aRoom, room);
                }
                iGroupRoom.Add(aGroup, room);
                room.Add(aGroup);
                // A new room is published only after it holds its first group, so watchers of
                // Rooms never see it empty.
                if (created)
                {
                    iRooms.Add(room);
                }
            }
        }

        public void Dispose()
        {
            Network.Execute(() =>
            {
                iTopology4.Groups.RemoveWatcher(this);
                // The keys are copied first because UnorderedRemove changes iRoomWatchers.
                // Removing each group empties and disposes every room before iRooms itself is
                // disposed.
                foreach (ITopology4Group group in iRoomWatchers.Keys.ToArray())
                {
                    UnorderedRemove(group);
                }
                iRooms.Dispose();
            });
        }
    }
}
