/*
 * Keeps a name-sorted, observable list of other rooms that this room could add as zone listeners.
 * It combines three inputs. The first is the room, if any, that sends to this room. The second is
 * the listeners and CanAddListeners flag of this room's zone sender. The third is which other
 * rooms have an enabled, non-static zone receiver. Each watcher callback updates its part of that
 * state and calls Refresh, which computes the wanted set and applies only the difference through
 * Add and Remove. While CanAddListeners is false the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public class ZoneList : WatchableOrdered<IStandardRoom>
    {
        readonly IStandardRoom room;
        readonly IWatchableOrdered<IStandardRoom> rooms;
        readonly IDisposable roomsWatcher;
        readonly List<IDisposable> zoneReceiverWatchers;
        readonly IDisposable receiverWatcher;
        readonly IDisposable senderWatcher;
        readonly IList<IStandardRoom> enabledZoneReceivers;
        IDisposable listenersWatcher;
        IStandardRoom currentSender;
        IEnumerable<IStandardRoom> listeners;
        IDisposable canAddListenersWatcher;
        bool canAddListeners;

        public ZoneList(IWatchableThread thread, IStandardRoom room, IWatchableOrdered<IStandardRoom> rooms)
            : base(thread)
        {
            this.room = room;
            this.rooms = rooms;

            listeners = Enumerable.Empty<IStandardRoom>();
            this.enabledZoneReceivers = new List<IStandardRoom>();
            // Tracks the room that currently sends to this room so Refresh can leave it out;
            // Refresh runs only when that room actually changes.
            this.receiverWatcher = room.ZoneReceiver.CreateWatcher(value =>
            {
                var senderRoom = value.ZoneSender != null ? value.ZoneSender.Room : null;

                if (currentSender != senderRoom)
                {
                    currentSender = senderRoom;

                    Refresh();
                }
            });

            // Each new zone sender value replaces both inner watchers, disposing the old ones
            // first so the previous sender's callbacks no longer change listeners or
            // canAddListeners.
            this.senderWatcher = room.ZoneSender.CreateWatcher(value =>
            {
                if (listenersWatcher != null)
                {
                    listenersWatcher.Dispose();
                }

                listenersWatcher = value.Listeners.CreateWatcher(values =>
                {
                    listeners = values;

                    Refresh();
                });

                canAddListenersWatcher?.Dispose();

                canAddListenersWatcher = value.CanAddListeners.CreateWatcher(v =>
                {
                    canAddListeners = v;

                    Refresh();
                });
            });

            this.zoneReceiverWatchers = new List<IDisposable>();
            roomsWatcher = this.rooms.CreateWatcher(values =>
            {
                // Ensure the enabled list is cleared, and then refreshed.
                enabledZoneReceivers.Clear();
                // Refreshing with an empty enabled list removes every entry; the per-room watchers
                // created below add enabled rooms back as they report.
                Refresh();

                // Remove the old zone receiver watchers.
                foreach (var watcher in zoneReceiverWatchers)
                {
                    watcher.Dispose();
                }
                zoneReceiverWatchers.Clear();

                // watch the enabled value for each receiver except our own.
                foreach (var r in this.rooms.Values)
                {
                    if (r != this.room)
                    {
                        // Each callback closes over its own r, since foreach gives a fresh
                        // variable per iteration, so it updates only its room's entry.
                        zoneReceiverWatchers.Add(r.ZoneReceiver.CreateWatcher(zr =>
                        {
                            // The Contains checks mean a repeated notification with an unchanged
                            // enabled state neither adds a duplicate nor triggers another Refresh.
                            if (IsEnabled(zr) && !enabledZoneReceivers.Contains(r))
                            {
                                enabledZoneReceivers.Add(r);

                                Refresh();
                            }
                            else if (!IsEnabled(zr) && enabledZoneReceivers.Contains(r))
                            {
                                enabledZoneReceivers.Remove(r);

                                Refresh();
                            }
                        }));
                    }
                }
            });
        }

        bool IsEnabled(IZoneReceiver zoneReceiver)
        {
            // A static receiver counts as not enabled, so such a room never appears in the list.
            return zoneReceiver.Enabled && !zoneReceiver.IsStatic;
        }

        void Refresh()
        {
            // For example, enabled {A, B, C}, listeners {B} and sender C give {A}. With no sender,
            // excluding null removes nothing, and Except also drops duplicates.
            var newValues = canAddListeners
                ? enabledZoneReceivers.Except(listeners).Except(new[] {currentSender})
                : Enumerable.Empty<IStandardRoom>();
            // Values is copied with ToList because Add and Remove change it while the lazy added
            // and removed sequences are being enumerated.
            var oldValues = Values.ToList();

            var added = newValues.Except(oldValues);
            // removed is evaluated after the adds but against the oldValues copy, so rooms just
            // added are never removed again.
            var removed = oldValues.Except(newValues);

            foreach (var addedRoom in added)
            {
                AddRoom(addedRoom);
            }

            foreach (var removedRoom in removed)
            {
                RemoveRoom(removedRoom);
            }
        }

        /// <summary>
        /// The rooms watcher goes first so no new per-room watchers get created, then the state is
        /// reset so any late Refresh computes an empty list.
        /// </summary>
        public override void Dispose()
        {
            roomsWatcher.Dispose();

            foreach (var watcher in zoneReceiverWatchers)
            {
                watcher.Dispose();
            }
            zoneReceiverWatchers.Clear();

            receiverWatcher.Dispose();
            senderWatcher.Dispose();

            canAddListenersWatcher?.Dispose();
            canAddListenersWatcher = null;

            listenersWatcher?.Dispose();
            listenersWatcher = null;

            enabledZoneReceivers.Clear();
            listeners = Enumerable.Empty<IStandardRoom>();
            currentSender = null;

            base.Dispose();
        }

        void AddRoom(IStandardRoom aRoom)
        {
            // Inserts before the first room whose Name compares greater, so with Bath and Kitchen
            // listed, Hall goes to index 1. An equal name goes after the existing one.
            uint index = 0;
            foreach (var r in Values)
            {
                if (aRoom.Name.CompareTo(r.Name) < 0)
                {
                    break;
                }

                index += 1;
            }

            Add(aRoom, index);
        }

        void RemoveRoom(IStandardRoom aRoom)
        {
            Remove(aRoom);
        }
    }
}
