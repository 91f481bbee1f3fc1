/*
 * Exposes one named room's grouping state to a view and lets the user group other rooms with it.
 * Init watches the house's room list, and when a room with that name appears or changes instance,
 * the per-room watchers are torn down and rebuilt by AddWatchers; when it disappears they are torn
 * down and the room items cleared. AddWatchers feeds four things: channel, metadata and metatext
 * notifications; the candidate room items rebuilt from the zone list; SenderUnavailable, which the
 * group commands check; and IsStandby. Dispose expects Init to have run, since it disposes the
 * house watcher unconditionally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

using Kazoo.Core.ViewModels.Types;

using MvvmCross.Core.ViewModels;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class GroupViewModel : SuspendableMvxViewModel, IDisposable
    {
        private readonly IModel iModel;
        /// <summary>
        /// Candidate rooms for grouping, created on the model's watchable thread and rebuilt from
        /// scratch on each zone list update.
        /// </summary>
        private readonly TrulyObservableCollection<RoomItemInGroup> iRooms;
        /// <summary>
        /// House room-list watcher created by Init, kept until Dispose.
        /// </summary>
        private IDisposable iWatcher;

        /// <summary>
        /// Info controller owned here; it is disposed after the RoomInfo wrapper built on it.
        /// </summary>
        private IStandardRoomInfo iInfo;
        private IRoomInfo iInfoWatcher;
        private ZoneList iZoneList;
        private IDisposable iZoneListWatcher;
        private IStandardRoom iRoom;
        /// <summary>
        /// Replaced on every sender update, so at most one listeners watcher is alive.
        /// </summary>
        private IDisposable iListenersWatcher;
        private IDisposable iSenderWatcher;
        private IDisposable iStandbyWatcher;
        private bool iSenderUnavailable;
        private bool iAreAllRoomsGrouped;

        /**
         * Constructor.
         */
        public GroupViewModel(IModel aModel)
        {
            iModel = aModel;
            // AreAllRoomsGrouped is true only for a non-empty list where every item is InGroup, so
            // an empty list gives false rather than a vacuous true.
            iRooms = new TrulyObservableCollection<RoomItemInGroup>(aModel.WatchableThread);
            // The list changes, or reports an item's change, whenever a room joins or leaves.
            iRooms.CollectionChanged += (s, e) => AreAllRoomsGrouped = iRooms.Any() && iRooms.All(r => r.InGroup);
        }

        /**
         * Dispose unmanaged resources.
         */
        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposed flag makes repeat calls no-ops, and the finalizer path does nothing. The
        /// house watcher goes first so its callback cannot rebuild watchers mid-teardown, and items
        /// are disposed before the collection itself.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcher.Dispose();
                    DisposeWatchers();
                    ClearRoomViewModels();
                    iRooms.Dispose();
                }
            }
        }

        /**
         * Initialisation methods.
         */
        public void Init(string aRoomName)
        {
            // Runs on every room-list change; rooms match by exact name, and with duplicate names
            // the first one wins.
            iWatcher = iModel.House.Rooms.CreateWatcher(rooms =>
            {
                IStandardRoom firstMatch = rooms.FirstOrDefault(room => room.Name == aRoomName);
                if (firstMatch == null)
                {
                    // Room gone: iRoom becomes null, so if it reappears it counts as a new
                    // instance and watchers are rebuilt.
                    DisposeWatchers();
                    ClearRoomViewModels();
                    iRoom = null;
                }
                else if (firstMatch != iRoom)
                {
                    // Reached only for a different instance. The same object in a later update
                    // keeps its watchers, and old watchers are always disposed before new ones are
                    // made.
                    DisposeWatchers();
                    AddWatchers(firstMatch);
                    iRoom = firstMatch;
                    // AreAllRoomsGrouped is raised explicitly because the item list is rebuilt by
                    // the zone watcher, not here.
                    RaisePropertyChanged(() => Room);
                    RaisePropertyChanged(() => AreAllRoomsGrouped);
                }
            });
        }

        /**
         * Senders can come and go, so we need to potentially update whether or not we can
         * group this room.
         */
        public bool SenderUnavailable
        {
            get { return iSenderUnavailable; }
            private set
            {
                // Raises on every set, even when the value is unchanged, unlike
                // AreAllRoomsGrouped, which uses SetProperty.
                iSenderUnavailable = value;
                RaisePropertyChanged(() => SenderUnavailable);
            }
        }
        /**
         * IsStandby is retreived from the room to indicate standby status.
         */
        public bool IsStandby { get; private set; }
        /**
         * The select room.
         */
        public IStandardRoom Room { get { return iRoom; } }
        /**
         * The rooms for selecting grouping.
         */
        public IList<RoomItemInGroup> Rooms { get { return iRooms; } }
        /**
         * Information about the current channel / track.
         */
        public IInfoChannel Channel => iInfoWatcher?.Channel ?? null;
        /// <summary>
        /// These return null while no room is watched.
        /// </summary>
        public IInfoMetadata Metadata => iInfoWatcher?.Metadata ?? null;
        public IInfoMetatext Metatext => iInfoWatcher?.Metatext ?? null;
        public IRoomInfo RoomInfo => iInfoWatcher ?? null;
        /**
         * Whether all rooms are grouped.
         */
        public bool AreAllRoomsGrouped
        {
            get { return iAreAllRoomsGrouped; }
            private set { SetProperty(ref iAreAllRoomsGrouped, value); }
        }

        /**
         * Commands on rooms.
         */
        public ICommand CommandGroupAll { get { return new MvxCommand(() =>
            {
                // SenderUnavailable is checked per item, so with no sender one log line is written
                // for each room.
                foreach (RoomItemInGroup room in Rooms)
                    if (!SenderUnavailable)
                        room.Room.GroupWith(iRoom);
                    else
                        iModel.Log.Write("Attempted to group all on with a room with no enabled sender");
            }); } }
        /**
         * Ungroup all devices.
         */
        public ICommand CommandUnGroupAll { get { return new MvxCommand(() =>
        {
            // Ungrouping needs no sender check.
            foreach (RoomItemInGroup room in Rooms)
                room.Room.UnGroup();
        }); } }
        /**
         * Set whether or not a room is grouped to this room.
         */
        public ICommand CommandSet { get { return new MvxCommand<RoomItemInGroup>(r =>
        {
            // Toggles the room. Leaving a group is always allowed, but joining needs an available
            // sender.
            if (r.InGroup)
                r.Room.UnGroup();
            else
                if (!SenderUnavailable)
                    r.Room.GroupWith(iRoom);
                else
                    iModel.Log.Write("Attempted to group on a room with no enabled sender");
        }); } }
        /**
         * Toggle whether or not the room is standby.
         */
        public ICommand CommandStandby { get { return new MvxCommand(() =>
            {
                // v holds the pre-toggle state, so a room in standby is tracked as "StandbyOff".
                bool v = IsStandby;
                Room.SetStandby(!IsStandby);
                iModel.Track("GroupAction", new Dictionary<string, string> { { "Action", v ? "StandbyOff" : "StandbyOn" } });
            }); } }

        /**
         * Set up watchers.
         */
        private void DisposeWatchers()
        {
            // Each watcher is disposed and nulled, so repeat calls are harmless; wrappers go
            // before what they wrap (info watcher before controller, zone watcher before zone
            // list).
            if (iInfoWatcher != null)
            {
                iInfoWatcher.Dispose();
                iInfoWatcher = null;
            }
            if (iInfo != null)
            {
                iInfo.Dispose();
                iInfo = null;
            }
            if (iZoneListWatcher != null)
            {
                iZoneListWatcher.Dispose();
                iZoneListWatcher = null;
            }
            if (iZoneList != null)
            {
                iZoneList.Dispose();
                iZoneList = null;
            }
            if (iListenersWatcher != null)
            {
                iListenersWatcher.Dispose();
                iListenersWatcher = null;
            }
            if (iSenderWatcher != null)
            {
                iSenderWatcher.Dispose();
                iSenderWatcher = null;
            }
            // Reset on every teardown, with a change notification, even when no sender was
            // watched.
            SenderUnavailable = false;
            if (iStandbyWatcher != null)
            {
                iStandbyWatcher.Dispose();
                iStandbyWatcher = null;
            }
        }
        private void AddWatchers(IStandardRoom aNewRoomInstance)
        {
            iInfo = aNewRoomInstance.CreateInfoController();
            // Each of the first three callbacks raises its own property plus RoomInfo; the fourth
            // does nothing.
            iInfoWatcher = new RoomInfo(iInfo,
                () =>
                {
                    RaisePropertyChanged(() => Channel);
                    RaisePropertyChanged(() => RoomInfo);
                },
                () =>
                {
                    RaisePropertyChanged(() => Metadata);
                    RaisePropertyChanged(() => RoomInfo);
                },
                () =>
                {
                    RaisePropertyChanged(() => Metatext);
                    RaisePropertyChanged(() => RoomInfo);
                },
                () => { });

            iZoneList = new ZoneList(iModel.WatchableThread, aNewRoomInstance, iModel.House.RoomsAvailable);
            // Every zone update disposes the old items and adds one per zone, which fires
            // CollectionChanged and recomputes AreAllRoomsGrouped.
            iZoneListWatcher = iZoneList.CreateWatcher(zones =>
            {
                ClearRoomViewModels();
                foreach (IStandardRoom zone in zones)
                    iRooms.Add(new RoomItemInGroup(aNewRoomInstance, zone));
            });
            iSenderWatcher = aNewRoomInstance.ZoneSender.CreateWatcher(s =>
            {
                // The previous listeners watcher is dropped before the new sender's listeners are
                // watched.
                if (iListenersWatcher != null)
                {
                    iListenersWatcher.Dispose();
                    iListenersWatcher = null;
                }
                // A null sender marks the room as unable to host a group.
                SenderUnavailable = s.Sender == null;
                iListenersWatcher = s.Listeners.CreateWatcher(rooms =>{});
            });
            iStandbyWatcher = aNewRoomInstance.Standby.CreateWatcher(standby =>
            {
                // Only eAllInStandby counts as standby. The auto-property raises nothing itself,
                // hence the explicit notification.
                IsStandby = standby == EStandby.eAllInStandby;
                RaisePropertyChanged(() => IsStandby);
            });
        }
        private void ClearRoomViewModels()
        {
            // Items are disposed before Clear so none are left undisposed.
            foreach (RoomItemInGroup room in iRooms)
                room.Dispose();
            iRooms.Clear();
        }
    }
}
