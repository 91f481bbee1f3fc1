/*
 * Maintains the target strings a newsfeed advert can be matched against: "Anyone", the platform
 * name, and a "ProductFamily." entry for each product family found in the house. A chain of
 * watchers follows the house's rooms and each room's groups, creating and disposing child watchers
 * as these appear and disappear. Each group's device is queried once for its model name.
 * NewsfeedTargets turns model names into families with ProductFamilyParser and republishes Current
 * whenever a new family appears. Each watcher's Dispose asserts it runs on the watchable thread.
 */
namespace cyneLix
{
    using meldaTo;
    using CyreTro.Os.App;
    using CyreTro.Xen;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public interface INewsfeedTargets
    {
        IWatchable<IEnumerable<string>> Current { get; }
    }

    internal class GroupModelWatcher : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;

        /// <summary>
        /// Set on disposal so a model name arriving later is dropped; the device query itself is
        /// not cancelled.
        /// </summary>
        private bool iDisposed;

        public GroupModelWatcher(IWatchableThread aWatchableThread, ITopologyGroup aGroup, Action<string> aModelCallback)
        {
            iWatchableThread = aWatchableThread;


            Group = aGroup;

            // The proxy is disposed once its model name has been read, whether or not the watcher
            // is still live.
            Group.Device.Create<IProxyProduct>(proxy =>
            {
                iWatchableThread.Assert();
                if (!iDisposed)
                {
                    aModelCallback(proxy.ModelName);
                }
                proxy.Dispose();
            }, CancellationToken.None);
        }

        public ITopologyGroup Group { get; private set; }

        public void Dispose()
        {
            iWatchableThread.Assert();
            iDisposed = true;
        }
    }

    internal class RoomModelWatcher : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IDisposable iGroupsWatcher;
        private readonly IList<GroupModelWatcher> iGroupModelWatchers;

        public RoomModelWatcher(IWatchableThread aWatchableThread, IStandardRoom aRoom, Action<string> aModelCallback)
        {
            iWatchableThread = aWatchableThread;

            Room = aRoom;

            iGroupModelWatchers = new List<GroupModelWatcher>();

            iGroupsWatcher = Room.Groups.CreateWatcher(groups =>
            {
                // This is a lazy view over the watcher list; both diffs below are materialized
                // with ToList before the list changes, so the loops can add and remove watchers
                // without invalidating an open enumeration.
                var remainingGroups = iGroupModelWatchers.Select(w => w.Group);

                var removedGroups = remainingGroups.Except(groups).ToList();
                var addedGroups = groups.Except(remainingGroups).ToList();

                foreach (var added in addedGroups)
                {
                    iGroupModelWatchers.Add(new GroupModelWatcher(iWatchableThread, added, aModelCallback));
                }

                foreach (var removed in removedGroups)
                {
                    // Single holds because a group gets a watcher only when it is not already in
                    // the list.
                    var watcher = iGroupModelWatchers.Where(r => r.Group == removed).Single();
                    watcher.Dispose();
                    iGroupModelWatchers.Remove(watcher);
                }
            });
        }

        public IStandardRoom Room { get; private set; }

        public void Dispose()
        {
            iWatchableThread.Assert();

            foreach (var watcher in iGroupModelWatchers)
            {
                watcher.Dispose();
            }

            iGroupModelWatchers.Clear();
            iGroupsWatcher.Dispose();
        }
    }

    internal class HouseModelWatcher : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IDisposable iRoomsWatcher;
        private readonly IList<RoomModelWatcher> iRoomModelWatchers;

        public HouseModelWatcher(IWatchableThread aWatchableThread, IStandardHouse aHouse, Action<string> aModelCallback)
        {
            iWatchableThread = aWatchableThread;

            iRoomModelWatchers = new List<RoomModelWatcher>();

            iRoomsWatcher = aHouse.RoomsAvailable.CreateWatcher(rooms =>
            {
                // Rooms are diffed the same way as groups in RoomModelWatcher: new rooms get a
                // RoomModelWatcher, and vanished rooms have theirs disposed and removed.
                var remainingRooms = iRoomModelWatchers.Select(w => w.Room);

                var removedRooms = remainingRooms.Except(rooms).ToList();
                var addedRooms = rooms.Except(remainingRooms).ToList();

                foreach (var added in addedRooms)
                {
                    iRoomModelWatchers.Add(new RoomModelWatcher(iWatchableThread, added, aModelCallback));
                }

                foreach (var removed in removedRooms)
                {
                    var watcher = iRoomModelWatchers.Where(r => r.Room == removed).Single();
                    watcher.Dispose();
                    iRoomModelWatchers.Remove(watcher);
                }
            });
        }

        public void Dispose()
        {
            // Disposing each room watcher in turn disposes its group watchers, so no pending model
            // name reaches the callback afterwards.
            iWatchableThread.Assert();

            foreach(var watcher in iRoomModelWatchers)
            {
                watcher.Dispose();
            }

            iRoomModelWatchers.Clear();
            iRoomsWatcher.Dispose();
        }
    }

    internal class ProductFamilyParser
    {
        public const string kUnknown = "Unknown";
        private readonly ILog iLog;

        public ProductFamilyParser(ILog aLog)
        {
            iLog = aLog;
        }

        /// <summary>
        /// Returns the text before the first space, so "Alpha Beta" gives "Alpha", and a null or
        /// blank model gives kUnknown. A model starting with a space gives an empty family, which
        /// NewsfeedTargets ignores.
        /// </summary>
        public string Parse(string aModel)
        {
            if (string.IsNullOrWhiteSpace(aModel))
            {
                return kUnknown;
            }
            var family = aModel.Split(' ').FirstOrDefault();

            iLog.Write("Discovered product family {0} from model {1}", family, aModel);

            return family;
        }
    }

    public class NewsfeedTargets : INewsfeedTargets, IDisposable
    {
        private readonly IWatchableThread watchableThread;
        /// <summary>
        /// Holds the families seen so far, each stored once; entries are never removed, even when
        /// their room or group goes away.
        /// </summary>
        private readonly IList<string> discoveredProductFamilies;
        private readonly IList<string> defaultValues;
        private readonly Watchable<IEnumerable<string>> current;
        private readonly HouseModelWatcher houseModelWatcher;
        private readonly ILog log;

        public const string kAnyone = "Anyone";

        public NewsfeedTargets(IWatchableThread watchableThread, IStandardHouse house, ISystemInfo systemInfo, ILog log)
        {
            {
                this.watchableThread = watchableThread;
                this.log = log;

                // These always-present targets start every published list.
                this.defaultValues = new List<string> { kAnyone, systemInfo.Platform.ToString() };

                discoveredProductFamilies = new List<string>();

                var productFamilyParser = new ProductFamilyParser(this.log);

                houseModelWatcher = new HouseModelWatcher(this.watchableThread, house, model =>
                {
                    var productFamily = productFamilyParser.Parse(model);

                    // Only a non-blank family not seen before changes the published targets, so
                    // the same model reported by several groups causes a single update.
                    if (!string.IsNullOrWhiteSpace(productFamily) && !discoveredProductFamilies.Contains(productFamily))
                    {
                        discoveredProductFamilies.Add(productFamily);
                        UpdateCurrent();
                    }
                });
            }

            // Starts out publishing just the defaults until a family is found.
            current = new Watchable<IEnumerable<string>>(this.watchableThread, "Targets", defaultValues);
        }

        private void UpdateCurrent()
        {
            // Union keeps order and drops duplicates: with families Alpha then Beta the list
            // becomes Anyone, the platform name, ProductFamily.Alpha, ProductFamily.Beta.
            current.Update(defaultValues.Union(discoveredProductFamilies.Select(f => $"ProductFamily.{f}")).ToList());
        }

        public IWatchable<IEnumerable<string>> Current => current;

        public void Dispose()
        {
            houseModelWatcher?.Dispose();
            current?.Dispose();
        }
    }
}
