/*
 * Derives a single house-wide multiroom flag from the rooms of a house. The outer watcher follows
 * the ordered room list and keeps one ZoneWatcher per room. Each ZoneWatcher puts its room into a
 * shared receiver list while the receiver is enabled, and into a shared sender list (through a
 * ZoneSenderEnabledWatcher) while the sender can add listeners. Every add or remove recomputes the
 * flag and pushes it to the supplied watchable. Watching starts only once the network thread runs
 * the scheduled registration, and Dispose tears everything down on that same thread.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    internal class MultiroomWatcher : IOrderedWatcher<IStandardRoom>, IDisposable
    {
        private readonly DisposeHandler iDisposeHandler;
        private readonly IWatchableThread iThread;
        private readonly Dictionary<IStandardRoom, ZoneWatcher> iZoneWatchers;
        private readonly List<IStandardRoom> iZoneReceivers;
        private readonly List<IStandardRoom> iZoneSenders;
        private readonly IWatchableOrdered<IStandardRoom> iRooms;
        private readonly Watchable<bool> iHasMultiroom;
        /// <summary>
        /// Set only after the room list has registered this watcher, so Dispose knows whether there
        /// is a registration to undo.
        /// </summary>
        private bool iInitialised;

        public MultiroomWatcher(IStandardHouse aHouse, Watchable<bool> aHasMultiroom)
        {
            iDisposeHandler = new DisposeHandler();
            iThread = aHouse.Network;
            iZoneWatchers = new Dictionary<IStandardRoom, ZoneWatcher>();
            iZoneReceivers = new List<IStandardRoom>();
            iZoneSenders = new List<IStandardRoom>();
            iRooms = aHouse.Rooms;
            iHasMultiroom = aHasMultiroom;
            iInitialised = false;
            // Registration is deferred to the network thread; if Dispose runs first,
            // WhenNotDisposed skips it and iInitialised stays false.
            aHouse.Network.Schedule(() => {
                iDisposeHandler.WhenNotDisposed(() => {
                    iRooms.AddWatcher(this);
                    iInitialised = true;
                });
            });
        }

        public void Dispose()
        {
            // Marks the handler disposed before queuing the teardown, so a still-pending scheduled
            // registration is skipped rather than run after disposal.
            iDisposeHandler.Dispose();
            iThread.Execute(() =>
            {
                if (iInitialised)
                {
                    iRooms.RemoveWatcher(this);
                }
                foreach (ZoneWatcher watcher in iZoneWatchers.Values)
                {
                    watcher.Dispose();
                }
                iZoneWatchers.Clear();
            });
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedClose()
        {
        }

        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            // Dictionary.Add throws if the same room is added twice; creating the ZoneWatcher
            // immediately starts watching that room's receiver and sender.
            iZoneWatchers.Add(aItem, new ZoneWatcher(this, aItem));
        }

        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            // The indexer throws KeyNotFoundException for a room that was never added.
            iZoneWatchers[aItem].Dispose();
            iZoneWatchers.Remove(aItem);
        }

        public void AddZoneReceiver(IStandardRoom aRoom)
        {
            // The lists can hold the same room more than once, and List.Remove drops only the
            // first match, so adds and removes must stay paired.
            iZoneReceivers.Add(aRoom);
            UpdateHasMultiroom();
        }

        public void RemoveZoneReceiver(IStandardRoom aRoom)
        {
            iZoneReceivers.Remove(aRoom);
            UpdateHasMultiroom();
        }

        public void AddZoneSender(IStandardRoom aRoom)
        {
            iZoneSenders.Add(aRoom);
            UpdateHasMultiroom();
        }

        public void RemoveZoneSender(IStandardRoom aRoom)
        {
            iZoneSenders.Remove(aRoom);
            UpdateHasMultiroom();
        }

        /// <summary>
        /// Worked cases: receivers {A} and senders {A} give false, since one room feeding only
        /// itself is not multiroom; receivers {A,B} and senders {A} give true; no receivers and
        /// senders {A} give false unless A's sender already has listeners.
        /// </summary>
        private void UpdateHasMultiroom()
        {
            bool multiroom = iZoneReceivers.Count > 0 && iZoneSenders.Count > 0;
            if (iZoneReceivers.Count == 1 && iZoneSenders.Count == 1)
            {
                if (iZoneSenders[0] == iZoneReceivers[0])
                {
                    multiroom = false;
                }
            }
            // With exactly one sender, listeners on that sender force the flag on, even with no
            // enabled receiver or when sender and receiver are the same room.
            if (iZoneSenders.Count == 1 && iZoneSenders[0].ZoneSender.Value.HasListeners.Value)
            {
                multiroom = true;
            }
            iHasMultiroom.Update(multiroom);
        }

        /// <summary>
        /// Per-room watcher: mirrors the receiver's Enabled flag into the receiver list and hands
        /// sender tracking to a ZoneSenderEnabledWatcher whose callbacks feed the sender list.
        /// </summary>
        private class ZoneWatcher : IWatcher<IZoneReceiver>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly MultiroomWatcher iWatcher;
            private readonly IStandardRoom iRoom;
            private ZoneSenderEnabledWatcher senderEnabledWatcher;

            public ZoneWatcher(MultiroomWatcher aWatcher, IStandardRoom aRoom)
            {
                iDisposeHandler = new DisposeHandler();
                iWatcher = aWatcher;
                iRoom = aRoom;
                iRoom.ZoneReceiver.AddWatcher(this);

                senderEnabledWatcher = new ZoneSenderEnabledWatcher(iRoom.ZoneSender,
                    (sender) => iWatcher.AddZoneSender(sender.Room),
                    (sender) => iWatcher.RemoveZoneSender(sender.Room));
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();
                senderEnabledWatcher.Dispose();
                iRoom.ZoneReceiver.RemoveWatcher(this);
            }

            public void ItemOpen(string aId, IZoneReceiver aValue)
            {
                if (aValue.Enabled)
                {
                    iWatcher.AddZoneReceiver(iRoom);
                }
            }

            /// <summary>
            /// Only transitions change the list; an update that keeps Enabled the same, true or
            /// false, does nothing, so a room is added once per enabled period.
            /// </summary>
            public void ItemUpdate(string aId, IZoneReceiver aValue, IZoneReceiver aPrevious)
            {
                if (aPrevious.Enabled && !aValue.Enabled)
                {
                    iWatcher.RemoveZoneReceiver(iRoom);
                }
                if (aValue.Enabled && !aPrevious.Enabled)
                {
                    iWatcher.AddZoneReceiver(iRoom);
                }
            }

            /// <summary>
            /// Undoes the add from ItemOpen or ItemUpdate when the receiver closes while still
            /// enabled.
            /// </summary>
            public void ItemClose(string aId, IZoneReceiver aValue)
            {
                if (aValue.Enabled)
                {
                    iWatcher.RemoveZoneReceiver(iRoom);
                }
            }
        }
    }
}
