/*
 * Builds the house model on the network thread from a watched set of topology rooms. The
 * constructor only makes the watchables; the hidden-rooms filter, the senders watcher and the room
 * watcher are set up in a scheduled step. Each added topology room becomes a StandardRoom inserted
 * by name into RoomsAvailable, with a static zone receivers watcher and a registrations watcher of
 * its own. Every change to rooms, senders or static receivers reruns UpdateZones, which recomputes
 * each room's receiver state and each sender's listeners from scratch. Dispose undoes the
 * scheduled setup on the network thread before releasing the watchables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The house: a StandardRoom for each topology room, ordered by name, with the rooms to show
    /// (static zone outputs left out), the senders on the network and who listens to whom. A room
    /// listens to another while its Receiver source plays that room's sender, or, as a static zone
    /// receiver, through a zone output fed by it.
    /// </summary>
    public class StandardHouse : IStandardHouse, IStaticZoneReceiversCollection, IUnorderedWatcher<ITopologyRoom>, IDisposable
    {
        private readonly IWatchableUnordered<ITopologyRoom> iTopologyRooms;
        private readonly ILog iLog;
        private readonly DisposeHandler iDisposeHandler = new DisposeHandler();
        private readonly WatchableOrdered<IStandardRoom> iRoomsAvailable;
        private readonly WatchableOrdered<IStandardRoom> iRooms;
        private readonly Watchable<bool> iHasMultiroom;
        private readonly Watchable<IEnumerable<ITopologyRegistration>> iRegistrations;
        private readonly SendersList iSenders;
        private readonly MultiroomWatcher iMultiroom;
        /// <summary>
        /// Maps each topology room to the StandardRoom made for it, so UnorderedRemove can find and
        /// release it.
        /// </summary>
        private readonly Dictionary<ITopologyRoom, StandardRoom> iRoomLookup = new Dictionary<ITopologyRoom, StandardRoom>();
        private readonly Dictionary<IStandardRoom, IDisposable> iRoomWatchers = new Dictionary<IStandardRoom, IDisposable>();
        private readonly Dictionary<IStandardRoom, StaticZoneReceiversWatcher> iStaticWatchers = new Dictionary<IStandardRoom, StaticZoneReceiversWatcher>();
        /// <summary>
        /// At most one static sender device per room; a later AddStaticZoneReceiver for the room
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<IStandardRoom, IDevice> iStaticReceivers = new Dictionary<IStandardRoom, IDevice>();
        private HiddenRoomsFilter iFilter;
        private IDisposable iSendersWatcher;

        public StandardHouse(ITopologyNetwork aNetwork, IWatchableUnordered<ITopologyRoom> aRooms, ILog aLog)
        {
            Network = aNetwork;
            iTopologyRooms = aRooms;
            iLog = aLog;
            iRoomsAvailable = new WatchableOrdered<IStandardRoom>(aNetwork);
            iRooms = new WatchableOrdered<IStandardRoom>(aNetwork);
            iHasMultiroom = new Watchable<bool>(aNetwork, "HasMultiroom", false);
            iRegistrations = new Watchable<IEnumerable<ITopologyRegistration>>(aNetwork, "Registrations", Enumerable.Empty<ITopologyRegistration>());
            iSenders = new SendersList(aNetwork);
            iMultiroom = new MultiroomWatcher(this, iHasMultiroom);
            // iFilter stays null until this step runs, and Dispose checks that to know whether
            // there is setup to undo.
            aNetwork.Schedule(() => iDisposeHandler.WhenNotDisposed(() =>
            {
                iFilter = new HiddenRoomsFilter(iRoomsAvailable, iRooms, aLog, false);
                // Any change in the senders on the network recomputes the zones.
                iSendersWatcher = iSenders.Senders.CreateWatcher(aSenders => UpdateZones());
                // The room watcher is added last, so every UnorderedAdd finds the filter and
                // senders watcher already in place.
                aRooms.AddWatcher(this);
            }));
        }

        public ITopologyNetwork Network { get; }
        public IWatchableOrdered<IStandardRoom> Rooms => iRooms;
        public IWatchableOrdered<IStandardRoom> RoomsAvailable => iRoomsAvailable;
        public IWatchable<bool> HasMultiroom => iHasMultiroom;
        public IWatchable<IEnumerable<ITopologyRegistration>> Registrations => iRegistrations;

        /// <summary>
        /// The open, initialised and close notices need no work: all state follows the add and
        /// remove calls.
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

        public void UnorderedAdd(ITopologyRoom aItem)
        {
            var room = new StandardRoom(Network, aItem, this, iLog);
            iRoomLookup.Add(aItem, room);
            // The index is the number of rooms whose name sorts at or before the new one, so with
            // Den and Kitchen present, Hall goes in at 1, and a duplicate name goes after the
            // rooms already there.
            uint index = (uint)iRoomsAvailable.Values.Count(r => r.Name.CompareTo(room.Name) <= 0);
            iRoomsAvailable.Add(room, index);
            // Existing watchers learn of the new room first; the new room's own watcher is then
            // given every available room, itself included.
            foreach (StaticZoneReceiversWatcher watcher in iStaticWatchers.Values)
            {
                watcher.RoomAdded(room);
            }
            iStaticWatchers.Add(room, new StaticZoneReceiversWatcher(Network, this, room, iRoomsAvailable.Values.ToArray()));
            iRoomWatchers.Add(room, room.Registrations.CreateWatcher(aRegistrations => UpdateRegistrations()));
            // The new room may send to or listen to rooms already present.
            UpdateZones();
        }

        public void UnorderedRemove(ITopologyRoom aItem)
        {
            // A topology room that was never added throws here.
            StandardRoom room = iRoomLookup[aItem];
            iRoomLookup.Remove(aItem);
            // The room's own watcher is disposed first so it is not told of its own removal.
            iStaticWatchers[room].Dispose();
            iStaticWatchers.Remove(room);
            foreach (StaticZoneReceiversWatcher watcher in iStaticWatchers.Values)
            {
                watcher.RoomRemoved(room);
            }
            iRoomWatchers[room].Dispose();
            iRoomWatchers.Remove(room);
            // Taken out of RoomsAvailable before it is disposed and before the recomputes below,
            // so neither sees it.
            iRoomsAvailable.Remove(room);
            room.Dispose();
            UpdateRegistrations();
            UpdateZones();
        }

        public bool AddStaticZoneReceiver(IDevice aSenderDevice, IStandardRoom aRoom)
        {
            // Accepts only a sender device that is in a group of some available room; otherwise
            // nothing changes and false is returned.
            if (!iRoomsAvailable.Values.Any(r => r.Groups.Value.Any(g => g.Device == aSenderDevice)))
            {
                return false;
            }
            iStaticReceivers[aRoom] = aSenderDevice;
            UpdateZones();
            return true;
        }

        public void RemoveStaticZoneReceiver(IDevice aSenderDevice, IStandardRoom aRoom)
        {
            // The device is not checked; whatever static entry the room had is removed.
            iStaticReceivers.Remove(aRoom);
            UpdateZones();
        }

        /// <summary>
        /// The metadata of the sender on aDevice, as receivers are given it; null when there is
        /// none.
        /// </summary>
        internal ISenderMetadata SenderMetadata(IDevice aDevice)
        {
            // Senders are matched by device Udn, not by object.
            return aDevice == null ? null : iSenders.Senders.Values.FirstOrDefault(s => s.Device.Udn == aDevice.Udn)?.Metadata.Value;
        }

        /// <summary>
        /// Works out, for every room, the sender it listens to and, for every sender, its
        /// listeners.
        /// </summary>
        internal void UpdateZones()
        {
            Network.Assert();
            var rooms = iRoomsAvailable.Values.Cast<StandardRoom>().ToArray();
            // Every room starts with an empty listener list, so a sender nobody listens to has its
            // listeners cleared.
            var listeners = rooms.ToDictionary(r => r, r => new List<IStandardRoom>());
            foreach (StandardRoom room in rooms)
            {
                // A static entry wins over whatever the room's Receiver source is playing.
                bool isStatic = iStaticReceivers.TryGetValue(room, out IDevice device);
                if (!isStatic)
                {
                    string uri = room.ListeningTo;
                    // A room listening through its Receiver source is matched to the sender whose
                    // metadata Uri equals the address it plays.
                    device = string.IsNullOrEmpty(uri) ? null : iSenders.Senders.Values.FirstOrDefault(s => s.Metadata.Value.Uri == uri)?.Device;
                }
                // For a static receiver the sender room is one whose groups hold the device;
                // otherwise it is the room whose zone sender device has the same Udn. A room is
                // never its own sender.
                StandardRoom sender = device == null ? null : rooms.FirstOrDefault(r => r != room && (isStatic
                    ? r.Groups.Value.Any(g => g.Device == device)
                    : r.ZoneSender.Value.Device?.Udn == device.Udn));
                if (sender != null)
                {
                    listeners[sender].Add(room);
                }
                // Enabled when the room has a Receiver source or is a static receiver; the sender
                // is null when no room matched.
                room.SetZoneReceiver(room.ReceiverSource != null || isStatic, isStatic, sender?.ZoneSender.Value);
            }
            // Listeners are set only after every room has been placed, so each sender gets its
            // complete list.
            foreach (StandardRoom room in rooms)
            {
                ((ZoneSender)room.ZoneSender.Value).SetListeners(listeners[room]);
            }
        }

        private void UpdateRegistrations()
        {
            // Flattens the registrations of every available room into one array.
            iRegistrations.Update(iRoomsAvailable.Values.Cast<StandardRoom>().SelectMany(r => r.Registrations.Value).ToArray());
        }

        public void Dispose()
        {
            iDisposeHandler.Dispose();
            Network.Execute(() =>
            {
                if (iFilter != null)
                {
                    iTopologyRooms.RemoveWatcher(this);
                    // Keys are copied because UnorderedRemove edits iRoomLookup; each room is
                    // disposed and its watchers dropped as in a normal removal.
                    foreach (ITopologyRoom room in iRoomLookup.Keys.ToArray())
                    {
                        UnorderedRemove(room);
                    }
                    iSendersWatcher.Dispose();
                    iFilter.Dispose();
                }
                iMultiroom.Dispose();
            });
            iSenders.Dispose();
            // The house's own watchables are disposed last, after everything that updates them has
            // been released.
            Network.Execute(() =>
            {
                iRoomsAvailable.Dispose();
                iRooms.Dispose();
                iHasMultiroom.Dispose();
                iRegistrations.Dispose();
            });
        }
    }
}
