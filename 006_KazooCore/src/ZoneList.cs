/*
 * Keeps an ordered, watchable list, sorted by name, of the rooms other than a given room whose
 * zone receiver is enabled. Whenever the room collection reports a new list, the zone list is
 * emptied and every per-room watcher is disposed. A fresh zone-receiver watcher is then made for
 * each other room, and it adds or removes its room as the enabled flag changes. Dispose stops the
 * collection watcher and all receiver watchers before the base disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class ZoneList : WatchableOrdered<IStandardRoom>
    {
        public ZoneList(IWatchableThread aThread, IStandardRoom aRoom, IWatchableOrdered<IStandardRoom> aRooms)
            : base(aThread)
        {
            iRoom = aRoom;
            iRooms = aRooms;
            iZoneReceiverWatchers = new List<IDisposable>();

            // Rebuilding from scratch leaves no watchers or entries behind for rooms that have
            // left the collection.
            iWatcher = iRooms.CreateWatcher(l =>
            {
                Clear();
                foreach (var watcher in iZoneReceiverWatchers)
                {
                    watcher.Dispose();
                }
                iZoneReceiverWatchers.Clear();

                foreach (var r in l)
                {
                    if (r != iRoom)
                    {
                        iZoneReceiverWatchers.Add(
                            r.ZoneReceiver.CreateWatcher(zr =>
                                {
                                    if (zr.Enabled)
                                    {
                                        // The Contains checks prevent a duplicate add, or removal
                                        // of an absent room, when the flag is reported again
                                        // unchanged.
                                        if (!Values.Contains(r))
                                        {
                                            AddRoom(r);
                                        }
                                    }
                                    else
                                    {
                                        if (Values.Contains(r))
                                        {
                                            RemoveRoom(r);
                                        }
                                    }
                                })
                        );
                    }
                }
            });
        }

        public override void Dispose()
        {
            if (!disposed)
            {
                disposed = true;

                iWatcher.Dispose();
                foreach (var watcher in iZoneReceiverWatchers)
                {
                    watcher.Dispose();
                }
                iZoneReceiverWatchers.Clear();

                base.Dispose();
            }
        }

        private void AddRoom(IStandardRoom aRoom)
        {
            // Inserts after every room whose name sorts at or before the new one, so equal names
            // keep their arrival order. Example: with Hall and Study listed, Kitchen gets index 1.
            uint insertIndex = 0;

            foreach (var v in Values)
            {
                if (aRoom.Name.CompareTo(v.Name) < 0)
                {
                    break;
                }

                insertIndex++;
            }

            Add(aRoom, insertIndex);
        }

        private void RemoveRoom(IStandardRoom aRoom)
        {
            Remove(aRoom);
        }

        private readonly IStandardRoom iRoom;
        private readonly IWatchableOrdered<IStandardRoom> iRooms;
        private readonly IDisposable iWatcher;
        private List<IDisposable> iZoneReceiverWatchers;
        private bool disposed;
    }
}
