/*
 * Tracks which room of the house is current and publishes it as a watchable room model. A room is
 * chosen from three sources: the house's room list (UpdateRooms), a room-set message, and a
 * room-name request. A name request selects the matching room, or else saves the name in settings
 * for a later room list to match. UpdateRoom is where rooms are swapped: it tears down the old
 * room's watchers, joins the new room and, while the room's external watcher is enabled, feeds
 * preset snapshots to a reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;
using meldaTo;
using Kazoo.Core.Adapters;

namespace Kazoo.Core
{
    class ModelRooms : IDisposable
    {
        public ModelRooms(IWatchableThread aThread, IStandardHouse aHouse, ILog aLog, AppSettings aSettings)
        {
            iThread = aThread;
            iHouse = aHouse;
            iSettings = aSettings;
            iLog = aLog;
            iRoomsAvailable = new RoomsAvailable(aHouse);
            iRoom = new Watchable<IModelRoom>(iThread, "room", new ModelRoom());

            // UpdateRooms runs for each room list the house delivers, so it drives both the first
            // selection at startup and any reselection.
            iRoomsWatcher = iHouse.Rooms.CreateWatcher(UpdateRooms);
            var messenger = Mvx.Resolve<IMvxMessenger>();
            iMessageTokenRoom = messenger.SubscribeOnMainThread<MessageRoomSet>((MessageRoomSet m) => UpdateRoom(m.Room));
            iMessageTokenRoomName = messenger.SubscribeOnMainThread<MessageRequestRoomName>((MessageRequestRoomName m) =>
            {
                // The lookup is scheduled onto the watchable thread; SingleOrDefault throws if two
                // rooms share the requested name.
                iThread.Schedule(() =>
                {
                    var rooms = iHouse.Rooms.Values;
                    var room = rooms.SingleOrDefault(r => r.Name == m.Room);
                    if (room != null)
                    {
                        UpdateRoom(room);
                    }
                    else
                    {
                        // No room has this name yet, so only the name is saved; UpdateRooms
                        // selects the room once a list containing that name arrives.
                        iSettings.Room = m.Room;
                    }
                });
            });
        }

        public void Dispose()
        {
            // Teardown runs on the watchable thread. DisposeExistingRoom precedes iRoom.Dispose
            // because it publishes an empty model through iRoom.
            iThread.Execute(() =>
            {
                DisposeExistingRoom();
                iMessageTokenRoom.Dispose();
                iMessageTokenRoomName.Dispose();
                iRoomsWatcher.Dispose();
                iRoom.Dispose();
            });
        }

        public IWatchable<IModelRoom> Room
        {
            get { return iRoom; }
        }

        /// <summary>
        /// If the selected room has left the list but is still available, selection moves to the
        /// head of its zone sender chain; if it is gone entirely, selection is cleared.
        /// </summary>
        private void UpdateRooms(IEnumerable<IStandardRoom> aRooms)
        {
            if (iRoomSelected)
            {
                if (!aRooms.Contains(iRoom.Value.Room))
                {
                    if (iRoomsAvailable.IsAvailable(iRoom.Value.Room))
                    {
                        // UpdateRoom overwrites iSettings.Room with the sender room's name, so the
                        // saved name is restored; when the user's room reappears, the loop below
                        // picks it again by name.
                        var savedRoom = iSettings.Room;
                        UpdateRoom(FindSenderRoom(iRoom.Value.Room, iRoom.Value.Room));
                        iSettings.Room = savedRoom;
                    }
                    else
                    {
                        UpdateRoom(null);
                    }

                    return;
                }

                // Handle a selected room changing its name
                if (iRoom.Value.Room.Name == iSettings.Room)
                {
                    // The selected room is still listed under the saved name, so nothing changes;
                    // if the names differ, the loop below searches for the saved name.
                    return;
                }
            }

            /* either a host not selected yet or selected host isn't available
            * enter here either at startup, when we don't have a host selected or
            * when the role isn't supported or we've been removed from the xM role */
            foreach (var room in aRooms)
            {
                // If we're selecting from a name, use that, otherwise just use the first in the list
                if (String.IsNullOrEmpty(iSettings.Room) || room.Name == iSettings.Room)
                {
                    // With saved name "Kitchen" and rooms Lounge, Kitchen, Kitchen is chosen; with
                    // an empty name Lounge, the first, is chosen; with no match nothing changes.
                    UpdateRoom(room);
                    return;
                }
            }
        }

        /// <summary>
        /// Walks zone receivers upward until a room has no sender or its sender is the starting
        /// room. If A receives from B and B from C, with C having no sender, the result is C; if
        /// B's sender were A, it is B.
        /// </summary>
        private IStandardRoom FindSenderRoom(IStandardRoom aRootRoom, IStandardRoom aRoom)
        {
            IZoneSender zoneSender = aRoom.ZoneReceiver.Value.ZoneSender;

            if (zoneSender != null)
            {
                var senderRoom = zoneSender.Room;
                if (senderRoom != aRootRoom)
                {
                    return FindSenderRoom(aRootRoom, senderRoom);
                }
            }

            return aRoom;
        }

        /// <summary>
        /// A null aRoom clears the selection. The previous watchers are disposed first, and
        /// iRoomSelected ends true only for a non-null room.
        /// </summary>
        private void UpdateRoom(IStandardRoom aRoom)
        {
            DisposeExistingRoomWatchers();

            if (aRoom != null)
            {
                if (iRoom.Value.Room != null)
                {
                    // Unjoin and Join use the same DisposeExistingRoom callback, so the handler
                    // given to a room is the one later removed.
                    iRoom.Value.Room.Unjoin(DisposeExistingRoom);
                }
                aRoom.Join(DisposeExistingRoom);

                iRoomWatcherExternal = new StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv(aRoom, iLog);

                // Runs on each change of Enabled: the old snapshot chain is torn down, and a new
                // one is built only while enabled.
                iEnabledExternalWatcher = iRoomWatcherExternal.Enabled.CreateWatcher(enabled =>
                {
                    // Watch Presets first, as Retrievers and session initialisation depends on this information
                    if (iSnapshotWatcherExternal != null)
                    {
                        iSnapshotWatcherExternal.Dispose();
                        iSnapshotWatcherExternal = null;
                    }

                    if (snapshotAdapter != null)
                    {
                        snapshotAdapter.Dispose();
                        snapshotAdapter = null;
                    }
                    // Dispose existing snapshot

                    if (iSnapshotReader != null)
                    {
                        iSnapshotReader.Dispose();
                        iSnapshotReader = null;
                    }

                    if (enabled)
                    {
                        // The reader gets kReaderItemsCount and UpdateSnapshot, plus a callback
                        // that asserts if ever called and one that logs read failures.
                        iSnapshotReader = new SnapshotReader<IMediaPreset>(
                            iThread,
                            iLog,
                            kReaderItemsCount,
                            UpdateSnapshot,
                            () =>
                            {
                                Do.Assert(false);
                                return null;
                            },
                            ex =>
                            {
                                iLog.Write("Failed to read from DS Snapshot", ex);
                            });

                        // Every snapshot the adapter publishes from the Configured value is passed
                        // to the reader.
                        snapshotAdapter = new SourcePresetsSnapshotAdapter(iThread, iRoomWatcherExternal.Configured);

                        iSnapshotWatcherExternal = snapshotAdapter.Snapshot.CreateWatcher(iSnapshotReader.UpdateSnapshot);
                    }
                });

                iSettings.Room = aRoom.Name;
            }

            iRoom.Update(new ModelRoom(aRoom));
            iRoomSelected = (aRoom != null);
        }

        /// <summary>
        /// Each field is disposed and nulled, so repeated calls do nothing more; the Enabled
        /// watcher goes before the external watcher it observes.
        /// </summary>
        private void DisposeExistingRoomWatchers()
        {
            if (iSnapshotReader != null)
            {
                iSnapshotReader.Dispose();
                iSnapshotReader = null;
            }

            if (iSnapshotWatcherExternal != null)
            {
                iSnapshotWatcherExternal.Dispose();
                iSnapshotWatcherExternal = null;
            }

            if (snapshotAdapter != null)
            {
                snapshotAdapter.Dispose();
                snapshotAdapter = null;
            }

            if (iEnabledExternalWatcher != null)
            {
                iEnabledExternalWatcher.Dispose();
                iEnabledExternalWatcher = null;
            }

            if (iRoomWatcherExternal != null)
            {
                iRoomWatcherExternal.Dispose();
                iRoomWatcherExternal = null;
            }

            iRoomSelected = false;
        }

        /// <summary>
        /// Receives snapshots read by iSnapshotReader; the body does nothing with them.
        /// </summary>
        void UpdateSnapshot(VirtualSnapshot<IMediaPreset> aMediaPresets, IEnumerable<uint> aAlphaMap)
        {
        }

        private void DisposeExistingRoom()
        {
            DisposeExistingRoomWatchers();

            iRoom.Update(new ModelRoom(null));
            iRoomSelected = false;
        }


        /// <summary>
        /// Holds the latest available-room list; UpdateRooms uses it to tell a room that left the
        /// list but is still available from one that is gone.
        /// </summary>
        class RoomsAvailable : IDisposable
        {
            public RoomsAvailable(IStandardHouse aHouse)
            {
                iWatcher = aHouse.RoomsAvailable.CreateWatcher((IEnumerable<IStandardRoom> rooms) =>
                {
                    iRooms = rooms;
                });
            }

            public void Dispose()
            {
                iWatcher.Dispose();
                iRooms = null;
            }

            public bool IsAvailable(string aName)
            {
                foreach (IStandardRoom room in iRooms)
                {
                    if (room.Name == aName)
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool IsAvailable(IStandardRoom aRoom)
            {
                return iRooms.Contains(aRoom);
            }


            private readonly IDisposable iWatcher;
            private IEnumerable<IStandardRoom> iRooms;
        }


        private readonly Watchable<IModelRoom> iRoom;
        private readonly MvxSubscriptionToken iMessageTokenRoom;
        private readonly MvxSubscriptionToken iMessageTokenRoomName;
        private readonly IDisposable iRoomsWatcher;
        private readonly AppSettings iSettings;
        private readonly IStandardHouse iHouse;
        private readonly IWatchableThread iThread;
        private readonly ILog iLog;
        private readonly RoomsAvailable iRoomsAvailable;
        /// <summary>
        /// Set true only by UpdateRoom with a non-null room; every teardown path resets it.
        /// </summary>
        private bool iRoomSelected;
        private StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv iRoomWatcherExternal;
        private IDisposable iEnabledExternalWatcher;
        private IDisposable iSnapshotWatcherExternal;
        private SourcePresetsSnapshotAdapter snapshotAdapter;

        ISnapshotReader<IMediaPreset> iSnapshotReader;
        private const uint kReaderItemsCount = 100;
    }
}
