/*
 * Keeps three kinds of state in step with a watched topology. StaticZoneReceiversWatcher follows
 * one room's source. While the source's group carries the "ZoneReceiver" attribute, it registers
 * the enabled sender's device with the house as a static zone receiver for that room, and it
 * undoes that registration when the source or sender changes. SendersList turns each device that
 * appears in an unordered device set into an IProxySender, created asynchronously, and keeps those
 * proxies in a list sorted by name. HiddenRoomsFilter mirrors an ordered room list into a second
 * list sorted by room name, leaving out every room whose only group has the "ZoneReceiver"
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using meldaTo;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The house is asked to register at most one device at a time for this room.
    /// isStaticZoneReceiver is the only record of whether that registration currently holds.
    /// </summary>
    internal class StaticZoneReceiversWatcher : IDisposable
    {
        /// <summary>
        /// Used only by Dispose, which hands the whole teardown to this thread.
        /// </summary>
        private readonly IWatchableThread thread;
        private readonly IStaticZoneReceiversCollection house;
        private readonly IStandardRoom room;
        /// <summary>
        /// One group watcher per room. Dictionary.Add in RoomAdded throws for a room added twice,
        /// and the indexer in RoomRemoved throws KeyNotFoundException for a room never added.
        /// </summary>
        private readonly IDictionary<IStandardRoom, IDisposable> groupWatchers;
        private readonly IDisposable sourceWatcher;
        /// <summary>
        /// Exists only while the current source's group has the "ZoneReceiver" attribute.
        /// </summary>
        private IDisposable senderWatcher;
        private IDevice senderDevice;
        /// <summary>
        /// True only after the house accepted a registration; TryAddStaticZoneReceiver stores the
        /// house's return value here.
        /// </summary>
        private bool isStaticZoneReceiver;
        /// <summary>
        /// Set first inside the teardown so that source and sender callbacks arriving afterwards
        /// return without touching state.
        /// </summary>
        private bool disposed;

        public StaticZoneReceiversWatcher(IWatchableThread thread, IStaticZoneReceiversCollection house, IStandardRoom room, IEnumerable<IStandardRoom> rooms)
        {
            this.thread = thread;
            this.house = house;
            this.room = room;
            this.groupWatchers = new Dictionary<IStandardRoom, IDisposable>();

            // Every known room gets its group watcher before the source is watched; senderDevice
            // is still null at this point.
            foreach (IStandardRoom r in rooms)
            {
                this.RoomAdded(r);
            }

            // Each source change first drops the sender watcher, device and any registration left
            // from the previous source, then watches the new group's sender only if that group has
            // the "ZoneReceiver" attribute.
            this.sourceWatcher = this.room.Source.CreateWatcher(src =>
            {
                if (this.disposed)
                {
                    return;
                }

                if (this.senderWatcher != null)
                {
                    this.senderWatcher.Dispose();
                    this.senderWatcher = null;
                }

                IDevice oldDevice = this.senderDevice;
                if (oldDevice != null)
                {
                    this.senderDevice = null;
                    this.TryRemoveStaticZoneReceiver(oldDevice);
                }

                if (src.Group.Attributes.Contains("ZoneReceiver"))
                {
                    // Each sender change undoes the previous device's registration before
                    // registering the new one, so switching senders never leaves two devices
                    // registered. A disabled sender, or one with no device, leaves none
                    // registered.
                    this.senderWatcher = src.Group.Sender.CreateWatcher(sender =>
                    {
                        if (this.disposed)
                        {
                            return;
                        }

                        IDevice toRemove = this.senderDevice;
                        if (toRemove != null)
                        {
                            this.senderDevice = null;
                            this.TryRemoveStaticZoneReceiver(toRemove);
                        }

                        if (sender.Enabled && sender.Device != null)
                        {
                            this.senderDevice = sender.Device;
                            this.TryAddStaticZoneReceiver(this.senderDevice);
                        }
                    });
                }
            });
        }

        public void RoomAdded(IStandardRoom room)
        {
            // When a room's groups change, registration is retried if one of its groups now holds
            // the sender device. This covers an earlier add that the house refused.
            this.groupWatchers.Add(room, room.Groups.CreateWatcher(groups =>
            {
                // Only look for 1 instance of our device in mapped groups
                if (groups.Any(g => g.Device == this.senderDevice &&
                                    !this.isStaticZoneReceiver))
                {
                    this.TryAddStaticZoneReceiver(this.senderDevice);
                }
            }));
        }

        public void RoomRemoved(IStandardRoom room)
        {
            // If the departing room still holds a group with the registered device, the
            // registration is withdrawn before the room's watcher goes away.
            if (room.Groups.Value.Any(g => g.Device == this.senderDevice &&
                                           this.isStaticZoneReceiver))
            {
                this.TryRemoveStaticZoneReceiver(this.senderDevice);
            }

            IDisposable watcher = this.groupWatchers[room];
            this.groupWatchers.Remove(room);
            watcher.Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // disposed is set before any watcher is disposed, so source or sender callbacks
                // that are already queued see it and return.
                this.thread.Execute(() =>
                {
                    this.disposed = true;

                    if (this.senderWatcher != null)
                    {
                        this.senderWatcher.Dispose();
                        this.senderWatcher = null;
                    }

                    this.sourceWatcher.Dispose();

                    // ToArray() forces evaluation and copying, avoiding
                    // "Collection was modified" issues
                    foreach (IStandardRoom r in this.groupWatchers.Keys.ToArray())
                    {
                        this.RoomRemoved(r);
                    }

                    Do.Assert(this.groupWatchers.Count() == 0);

                    this.senderDevice = null;
                });
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing while already registered. When the house returns false, the flag stays
        /// false and a later group or sender change can try again.
        /// </summary>
        private void TryAddStaticZoneReceiver(IDevice device)
        {
            Do.Assert(device != null, "AddStaticZoneReceiver: Device is null");
            if (!this.isStaticZoneReceiver)
            {
                this.isStaticZoneReceiver = this.house.AddStaticZoneReceiver(device, this.room);
            }
        }

        /// <summary>
        /// Calls the house only while registered, then clears the flag so a repeated call does
        /// nothing.
        /// </summary>
        private void TryRemoveStaticZoneReceiver(IDevice device)
        {
            Do.Assert(device != null, "RemoveStaticZoneReceiver: Device is null");
            if (this.isStaticZoneReceiver)
            {
                this.house.RemoveStaticZoneReceiver(device, this.room);
                this.isStaticZoneReceiver = false;
            }
        }
    }

    /// <summary>
    /// Watches an unordered set of devices and, for each one, asynchronously asks for an
    /// IProxySender. iSenderLookup maps each device to its proxy so that removal and Dispose can
    /// find and dispose it.
    /// </summary>
    internal class SendersList : IUnorderedWatcher<IDevice>, IDisposable
    {
        private readonly DisposeHandler iDisposeHandler;
        private readonly ITopologyNetwork iNetwork;
        private readonly WatchableOrdered<IProxySender> iWatchableSenders;
        /// <summary>
        /// Assigned only inside the scheduled callback, so it stays null until that runs, and stays
        /// null for good if Dispose comes first; Dispose checks for null.
        /// </summary>
        private IWatchableUnordered<IDevice> iSenders;
        private readonly Dictionary<IDevice, IProxySender> iSenderLookup;
        private bool iDisposed;
        /// <summary>
        /// Holds one token per device whose proxy creation is still pending. The creation callback
        /// removes the token, and UnorderedRemove cancels it.
        /// </summary>
        private readonly CancellationTokenTracker<IDevice> cancellationTokenTracker;

        public SendersList(ITopologyNetwork aNetwork)
        {
            this.iDisposeHandler = new DisposeHandler();
            this.iNetwork = aNetwork;
            this.iDisposed = false;
            this.iWatchableSenders = new WatchableOrdered<IProxySender>(aNetwork);
            this.iSenderLookup = new Dictionary<IDevice, IProxySender>();
            this.cancellationTokenTracker = new CancellationTokenTracker<IDevice>();

            // Subscribing is deferred to the network and wrapped in WhenNotDisposed, so a
            // SendersList disposed before the scheduled work runs never subscribes.
            iNetwork.Schedule(() =>
            {
                this.iDisposeHandler.WhenNotDisposed(() =>
                {
                    this.iSenders = aNetwork.Create<IProxySender>();
                    this.iSenders.AddWatcher(this);
                });
            });
        }

        public void Dispose()
        {
            // The dispose handler goes first so that later WhenNotDisposed calls are skipped. The
            // tracker is disposed next, then unsubscribing and disposing the proxies run through
            // the network's Execute.
            this.iDisposeHandler.Dispose();
            this.cancellationTokenTracker.Dispose();
            this.iNetwork.Execute(() =>
            {
                if (this.iSenders != null)
                {
                    this.iSenders.RemoveWatcher(this);
                }

                foreach (KeyValuePair<IDevice, IProxySender> kvp in this.iSenderLookup)
                {
                    kvp.Value.Dispose();
                }

                this.iWatchableSenders.Dispose();
            });
            this.iDisposed = true;
        }

        public IWatchableOrdered<IProxySender> Senders
        {
            get
            {
                // The ordered list is read while holding the dispose handler's lock.
                using (this.iDisposeHandler.Lock())
                {
                    return this.iWatchableSenders;
                }
            }
        }

        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedAdd(IDevice aItem)
        {
            // The token is registered before creation starts. The callback asserts that it can
            // still remove the token, which holds only if UnorderedRemove has not cancelled it.
            CancellationToken token = this.cancellationTokenTracker.Register(aItem);

            aItem.Create<IProxySender>(sender =>
            {
                Do.Assert(!this.iDisposed, "disposed in callback");
                Do.Assert(this.cancellationTokenTracker.TryRemove(aItem), "cancellationTokenTracker tryremove failed in callback");

                // Insert sender into the correct location in a list alphabetically sorted on sender name
                int i;
                // Finds the first existing sender whose name sorts after the new one, so a new
                // sender with a name equal to an existing one goes after it. For example, with
                // "Den" and "Kitchen" present, "Hall" passes "Den" at i=0 and stops at "Kitchen",
                // giving i=1. A name after every existing one gives i=count, which appends.
                // string.CompareTo compares by the current culture.
                for (i = 0; i < this.iWatchableSenders.Values.Count(); i++)
                {
                    IProxySender otherSender = this.iWatchableSenders.Values.ElementAt(i);
                    if (sender.Metadata.Value.Name.CompareTo(otherSender.Metadata.Value.Name) < 0)
                    {
                        break;
                    }
                }
                // Dictionary.Add throws if the same device already has a proxy.
                this.iSenderLookup.Add(aItem, sender);
                this.iWatchableSenders.Add(sender, (uint)i);
            }, token);
        }

        public void UnorderedRemove(IDevice aItem)
        {
            this.iDisposeHandler.WhenNotDisposed(() =>
            {
                // Cancels a creation that is still pending so its callback never inserts a device
                // that has already gone. A proxy that was already created is instead found in the
                // lookup below, removed and disposed.
                this.cancellationTokenTracker.TryRemove(aItem, callCancel: true);
            });

            if (this.iSenderLookup.TryGetValue(aItem, out IProxySender sender))
            {
                this.iSenderLookup.Remove(aItem);
                this.iWatchableSenders.Remove(sender);
                sender.Dispose();
            }
        }
    }

    /// <summary>
    /// Each source room gets a GroupsWatcher, which calls AddRoom or RemoveRoom as the room's
    /// groups change. A room appears in roomsFiltered only after its watcher has shown it.
    /// </summary>
    internal class HiddenRoomsFilter : IDisposable, IOrderedWatcher<IStandardRoom>
    {
        private readonly IWatchableOrdered<IStandardRoom> rooms;
        private readonly WatchableOrdered<IStandardRoom> roomsFiltered;
        private readonly IDictionary<IStandardRoom, GroupsWatcher> groupsWatchers;
        private readonly ILog log;
        private readonly bool logFilteringActions;

        public HiddenRoomsFilter(IWatchableOrdered<IStandardRoom> rooms, WatchableOrdered<IStandardRoom> roomsFiltered, ILog log, bool logFilteringActions)
        {
            this.rooms = rooms;
            this.roomsFiltered = roomsFiltered;
            this.groupsWatchers = new Dictionary<IStandardRoom, GroupsWatcher>();
            this.log = log.With("HiddenRoomsFilter", "HiddenRoomsFilter");
            this.logFilteringActions = logFilteringActions;

            this.rooms.AddWatcher(this);
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            // The room is not inserted here; its GroupsWatcher inserts it when the groups open and
            // do not mark it as hidden.
            GroupsWatcher watcher = new GroupsWatcher(aItem, showThis => this.AddRoom(showThis), hideThis => this.RemoveRoom(hideThis), this.log, this.logFilteringActions);
            this.groupsWatchers.Add(aItem, watcher);
        }

        /// <summary>
        /// Moves are ignored because the filtered list is ordered by name, not by source position.
        /// </summary>
        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            // The room's watcher is disposed before the room is removed, so no show can re-add the
            // room afterwards.
            this.groupsWatchers[aItem].Dispose();
            this.groupsWatchers.Remove(aItem);
            this.RemoveRoom(aItem);
        }

        public void OrderedClose()
        {
        }

        private void AddRoom(IStandardRoom room)
        {
            // Asserts against a room being shown twice without a hide in between.
            Do.Assert(!this.roomsFiltered.Values.Contains(room), "HiddenRoomsFilter.AddRoom: room already in values");
            this.roomsFiltered.Add(room, this.GetInsertIndex(room, this.roomsFiltered.Values));
        }

        private void RemoveRoom(IStandardRoom room)
        {
            // A hidden room was never added, so its absence is tolerated.
            if (this.roomsFiltered.Values.Contains(room))
            {
                this.roomsFiltered.Remove(room);
            }
        }

        /// <summary>
        /// Uses the same insertion rule as the sender list: the room goes before the first room
        /// with a greater name. For example, "Bath" among "Attic" and "Study" gets index 1.
        /// </summary>
        private uint GetInsertIndex(IStandardRoom aRoom, IEnumerable<IStandardRoom> aList)
        {
            int i;
            for (i = 0; i < aList.Count(); i++)
            {
                IStandardRoom r = aList.ElementAt(i);
                if (aRoom.Name.CompareTo(r.Name) < 0)
                {
                    break;
                }
            }
            return (uint)i;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.rooms.RemoveWatcher(this);
                // These asserts expect every room to have been removed through OrderedRemove
                // before Dispose runs.
                Do.Assert(this.roomsFiltered.Values.Count() == 0, "HiddenRoomsFilter.Dispose: rooms count != 0");
                Do.Assert(this.groupsWatchers.Values.Count == 0, "HiddenRoomsFilter.Dispose: watchers count != 0");
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Watches one room's groups and turns changes into calls to show or hide for that room.
        /// </summary>
        private class GroupsWatcher : IDisposable, IWatcher<IEnumerable<ITopologyGroup>>
        {
            private readonly IStandardRoom room;
            private readonly Action<IStandardRoom> hide;
            private readonly Action<IStandardRoom> show;
            private readonly ILog log;
            private readonly bool logFilteringActions;

            public GroupsWatcher(IStandardRoom room, Action<IStandardRoom> show, Action<IStandardRoom> hide, ILog log, bool logFilteringActions)
            {
                this.room = room;
                this.show = show;
                this.hide = hide;
                this.log = log;
                this.logFilteringActions = logFilteringActions;

                room.Groups.AddWatcher(this);
            }

            /// <summary>
            /// Hides only a room with exactly one group that has the "ZoneReceiver" attribute. A
            /// room with no groups, or with two such groups, is shown.
            /// </summary>
            private bool ShouldHide(IEnumerable<ITopologyGroup> groups)
            {
                return groups.Count() == 1 && groups.All(g => g.Attributes.Contains("ZoneReceiver"));
            }

            public void ItemOpen(string aId, IEnumerable<ITopologyGroup> aValue)
            {
                // A hidden room is simply not added, because it was never in the filtered list.
                if (ShouldHide(aValue))
                {
                    if (this.logFilteringActions)
                    {
                        this.log.Write("ItemOpen: removing " + this.room.Name + " as it's a static zone output");
                    }
                    return;
                }

                if (this.logFilteringActions)
                {
                    this.log.Write("ItemUpdate: adding " + this.room.Name + " as it's not a static zone output");
                }
                this.show(this.room);
            }

            public void ItemUpdate(string aId, IEnumerable<ITopologyGroup> aValue, IEnumerable<ITopologyGroup> aPrevious)
            {
                // Acts only when the hidden state flips; any other group change leaves the
                // filtered list untouched.
                if (ShouldHide(aPrevious) == ShouldHide(aValue))
                {
                    return;
                }

                // A hidden room that has stopped qualifying is shown. The opposite transition, at
                // the end of this method, hides the room.
                if (ShouldHide(aPrevious))
                {
                    if (this.logFilteringActions)
                    {
                        this.log.Write("ItemUpdate: adding " + this.room.Name + " as it's not a static zone output");
                    }
                    this.show(this.room);
                    return;
                }

                if (this.logFilteringActions)
                {
                    this.log?.Write("ItemUpdate: removing " + this.room.Name + " as it's a static zone output");
                }
                this.hide(this.room);
            }

            public void ItemClose(string aId, IEnumerable<ITopologyGroup> aValue)
            {
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Stops group notifications, so this room can no longer be shown or hidden.
                    this.room.Groups.RemoveWatcher(this);
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
