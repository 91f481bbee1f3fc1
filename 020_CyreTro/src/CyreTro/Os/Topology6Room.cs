/*
 * Adapts a room from the layer below into the topology room interface by watching its groups and
 * each group's standby flag. Each added or removed group updates a lookup of group watchers and
 * triggers CreateTree. CreateTree rebuilds every Topology6Group from that lookup, nests them with
 * InsertIntoTree, and publishes roots, sources, registrations and groups through watchables.
 * Standby flags are counted across groups and folded by EvaluateStandby into one room standby
 * state. Dispose detaches from the room and the groups, then disposes the current groups and the
 * watchables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using meldaTo;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    internal class Topology6Room : ITopologyRoom, IUnorderedWatcher<ITopology4Group>, IWatcher<bool>
    {
        private ITopologyNetwork iNetwork;
        private ITopology5Room iRoom;
        private readonly ILog iLog;

        /// <summary>
        /// Number of watched groups whose standby flag is currently true; EvaluateStandby compares
        /// it with iGroupLookup.Count to derive the room state.
        /// </summary>
        private uint iStandbyCount;
        /// <summary>
        /// Last published standby state, kept so EvaluateStandby pushes only changes.
        /// </summary>
        private EStandby iStandby;
        private Watchable<EStandby> iWatchableStandby;
        private Watchable<IEnumerable<ITopologyRoot>> iWatchableRoots;
        private Watchable<IEnumerable<ITopologySource>> iWatchableSources;
        private Watchable<IEnumerable<ITopologyRegistration>> iWatchableRegistrations;
        private Watchable<IEnumerable<ITopologyGroup>> iWatchableGroups;
        /// <summary>
        /// One watcher per group reported by the room; its count is the group total used by standby
        /// evaluation, and its entries are what CreateTree rebuilds from.
        /// </summary>
        private Dictionary<ITopology4Group, Topology6GroupWatcher> iGroupLookup;
        /// <summary>
        /// Every group in the current tree, nested or not; this list owns the groups and is the one
        /// that gets disposed.
        /// </summary>
        private List<Topology6Group> iGroup4s;
        /// <summary>
        /// Top-level groups only; always a subset of iGroup4s, since InsertIntoTree adds every root
        /// to both lists.
        /// </summary>
        private List<Topology6Group> iRoots;

        public Topology6Room(ITopologyNetwork aNetwork, ITopology5Room aRoom, ILog aLog)
        {
            iNetwork = aNetwork;
            iRoom = aRoom;
            iLog = aLog;

            Id = iRoom.Id;
            Name = iRoom.Name;
            Location = iRoom.Location;
            ProductImageUri = aRoom.ProductImageUri;

            iStandbyCount = 0;
            iStandby = EStandby.eAllInStandby;
            iWatchableStandby = new Watchable<EStandby>(iNetwork, "standby", EStandby.eAllInStandby);
            iWatchableRoots = new Watchable<IEnumerable<ITopologyRoot>>(iNetwork, "roots", new List<ITopologyRoot>());
            iWatchableSources = new Watchable<IEnumerable<ITopologySource>>(iNetwork, "sources", new List<ITopologySource>());
            iWatchableRegistrations = new Watchable<IEnumerable<ITopologyRegistration>>(iNetwork, "registration", new List<ITopologyRegistration>());
            iWatchableGroups = new Watchable<IEnumerable<ITopologyGroup>>(iNetwork, "groups", new List<ITopologyGroup>());
            iGroupLookup = new Dictionary<ITopology4Group, Topology6GroupWatcher>();
            iGroup4s = new List<Topology6Group>();
            iRoots = new List<Topology6Group>();

            // Registered after every field is set, so group callbacks find the lookup and lists
            // ready.
            iRoom.Groups.AddWatcher(this);
        }
        public void Dispose()
        {
            // remove all group handling
            iRoom.Groups.RemoveWatcher(this);
            iRoom = null;

            // Each group's standby watcher is removed before its group watcher is disposed.
            foreach (KeyValuePair<ITopology4Group, Topology6GroupWatcher> watchers in iGroupLookup)
            {
                watchers.Key.Standby.RemoveWatcher(this);
                watchers.Value.Dispose();
            }
            iGroupLookup = null;

            foreach (Topology6Group group in iGroup4s)
            {
                group.Dispose();
            }
            iGroup4s.Clear();
            iGroup4s = null;

            iWatchableStandby.Dispose();
            iWatchableStandby = null;
            iWatchableRoots.Dispose();
            iWatchableRoots = null;
            iWatchableSources.Dispose();
            iWatchableSources = null;
            iWatchableRegistrations.Dispose();
            iWatchableRegistrations = null;
            iWatchableGroups.Dispose();
            iWatchableGroups = null;

            // Roots need no separate disposal because each one is also in iGroup4s.
            iRoots = null;
        }
        public string Id { get; }
        public string Name { get; }
        public string Location { get; }
        public string ProductImageUri { get; }
        public IWatchable<EStandby> Standby
        {
            get
            {
                return iWatchableStandby;
            }
        }
        public IWatchable<IEnumerable<ITopologyRoot>> Roots
        {
            get
            {
                return iWatchableRoots;
            }
        }
        public IWatchable<IEnumerable<ITopologySource>> Sources
        {
            get
            {
                return iWatchableSources;
            }
        }
        public IWatchable<IEnumerable<ITopologyRegistration>> Registrations
        {
            get
            {
                return iWatchableRegistrations;
            }
        }
        public IWatchable<IEnumerable<ITopologyGroup>> Groups
        {
            get
            {
                return iWatchableGroups;
            }
        }
        /// <summary>
        /// Only forwards the request; the published Standby state changes later, when the groups'
        /// standby flags report back through the Item callbacks.
        /// </summary>
        public void SetStandby(bool aValue)
        {
            iRoom.SetStandby(aValue);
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
        public void UnorderedAdd(ITopology4Group aItem)
        {
            // The lookup entry is added before watching Standby, so the new group is already
            // counted when EvaluateStandby compares against iGroupLookup.Count; adding the same
            // group twice throws from Dictionary.Add.
            iGroupLookup.Add(aItem, new Topology6GroupWatcher(this, aItem));
            aItem.Standby.AddWatcher(this);
            CreateTree();
        }
        public void UnorderedRemove(ITopology4Group aItem)
        {
            // An unknown group throws here; the entry is removed before the standby watcher, so
            // ItemClose already sees the reduced group count.
            iGroupLookup[aItem].Dispose();
            iGroupLookup.Remove(aItem);
            aItem.Standby.RemoveWatcher(this);

            // With no groups left the tree is not rebuilt, so the watchables keep their last
            // published lists.
            if (iGroupLookup.Count > 0)
            {
                CreateTree();
            }
        }
        /// <summary>
        /// Rebuilds the whole tree from scratch on every call: new Topology6Group objects are made
        /// for every group, nested and published, and only then are the previous ones disposed, so
        /// watchers receive the new lists before the old items go away.
        /// </summary>
        internal void CreateTree()
        {
            List<ITopologyRegistration> registrations = new List<ITopologyRegistration>();
            List<Topology6Group> groups = new List<Topology6Group>();

            List<Topology6Group> previous = new List<Topology6Group>(iGroup4s);
            iGroup4s.Clear();
            iRoots.Clear();
            foreach (KeyValuePair<ITopology4Group, Topology6GroupWatcher> groupWatcher in iGroupLookup)
            {
                Topology6Group group = new Topology6Group(iNetwork, Id, Name, groupWatcher.Value.Name, groupWatcher.Key, groupWatcher.Value.Sources, iLog);
                InsertIntoTree(group);
                // Only groups with a non-empty ProductId are published as registrations.
                if (!string.IsNullOrEmpty(group.ProductId))
                {
                    registrations.Add(group);
                }
                groups.Add(group);
            }

            var roots = new List<ITopologyRoot>();
            var sources = new List<ITopologySource>();
            foreach (Topology6Group root in iRoots)
            {
                // Sources and senders are evaluated from the roots only, and the room's sources
                // are the roots' Sources combined.
                root.EvaluateSources();
                root.EvaluateSenders();
                sources.AddRange(root.Sources);
                roots.Add(root);
            }

            // For example, three unrelated groups give three roots, one warning line and three
            // detail lines.
            if (roots.Count() > 1)
            {
                ILog log = iLog.With("ohTopology", "Topology6Room");
                log.Write(String.Format("WARNING: {0} has {1} roots this could be a mis-configured system", Name, roots.Count()));
                foreach (ITopologyRoot root in roots)
                { 
                    log.Write("\tName=" + root.Name + " Udn=" + root.Device.Udn);
                }
            }

            iWatchableRoots.Update(roots);
            iWatchableSources.Update(sources);
            iWatchableRegistrations.Update(registrations);
            iWatchableGroups.Update(groups);

            foreach (Topology6Group group in previous)
            {
                group.Dispose();
            }
        }
        /// <summary>
        /// Places a new group in the forest. If an existing group accepts it as a child, it joins
        /// only iGroup4s, and the immediate return keeps iGroup4s from being enumerated after the
        /// change. Otherwise it becomes a root, and any current roots it accepts as children leave
        /// the root list. Example: with roots A and B, if C accepts B, the roots become A and C.
        /// </summary>
        void InsertIntoTree(Topology6Group aGroup)
        {
            // insert into appropriate place in tree
            if (iGroup4s.Count == 0)
            {
                // tree is empty
                iGroup4s.Add(aGroup);
                iRoots.Add(aGroup);
            }
            else
            {
                // put in appropriate list
                // then walk the entire list to see if there's anything to nest in lower groups
                // if group is nested in some kid, return.
                // otherwise we've found a new kid, add to roots.
                foreach (Topology6Group group in iGroup4s)
                {
                    if (group.AddIfIsChild(aGroup))
                    {
                        iGroup4s.Add(aGroup);
                        return;
                    }
                }
                // A copy is iterated because iRoots is changed inside the loop.
                List<Topology6Group> roots = new List<Topology6Group>(iRoots);
                foreach (Topology6Group group in roots)
                {
                    if (aGroup.AddIfIsChild(group))
                    {
                        // move group down in the tree!
                        iRoots.Remove(group);
                    }
                }
                iGroup4s.Add(aGroup);
                iRoots.Add(aGroup);
            }
        }
        /// <summary>
        /// Initial value from a group's standby watchable; only true adds to the count.
        /// </summary>
        public void ItemOpen(string aId, bool aValue)
        {
            if (aValue)
            {
                iStandbyCount++;
            }
            EvaluateStandby();
        }
        /// <summary>
        /// A change flips the flag, so the count moves by one in the direction of the new value.
        /// </summary>
        public void ItemUpdate(string aId, bool aValue, bool aPrevious)
        {
            if (aValue)
            {
                iStandbyCount++;
            }
            else
            {
                iStandbyCount--;
            }
            EvaluateStandby();
        }
        public void ItemClose(string aId, bool aValue)
        {
            if (aValue)
            {
                iStandbyCount--;
            }
            // Skipped once no groups remain, which keeps the published state when the last group
            // leaves.
            if (iGroupLookup.Count > 0)
            {
                EvaluateStandby();
            }
        }
        /// <summary>
        /// Maps the count to a state: zero gives eUnknown, a count equal to the group total gives
        /// eAllInStandby, and anything between gives eSomeInStandby. Example: with 3 groups, a
        /// count of 1 yields eSomeInStandby and 3 yields eAllInStandby.
        /// </summary>
        private void EvaluateStandby()
        {
            EStandby eval = EStandby.eUnknown;
            if (iStandbyCount > 0)
            {
                eval = EStandby.eSomeInStandby;
                if (iStandbyCount == iGroupLookup.Count)
                {
                    eval = EStandby.eAllInStandby;
                }
            }

            if (eval != iStandby)
            {
                iStandby = eval;
                iWatchableStandby.Update(eval);
            }
        }
    }
}
