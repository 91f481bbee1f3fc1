using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A fifth-layer room: the groups whose product names it as its room. Its id and location are
    /// its name, and its image is that of the group it was made for.
    /// </summary>
    public class Topology5Room : ITopology5Room, IDisposable
    {
        private readonly WatchableUnordered<ITopology4Group> iGroups;

        public Topology5Room(ITopologyNetwork aNetwork, string aName, string aProductImageUri)
        {
            Name = aName;
            ProductImageUri = aProductImageUri;
            iGroups = new WatchableUnordered<ITopology4Group>(aNetwork);
        }

        public string Id => Name;
        public string Name { get; }
        public string Location => Name;
        public string ProductImageUri { get; }
        public IWatchableUnordered<ITopology4Group> Groups => iGroups;

        internal void Add(ITopology4Group aGroup)
        {
            iGroups.Add(aGroup);
        }

        /// <summary>
        /// True when the room holds no group any more.
        /// </summary>
        internal bool Remove(ITopology4Group aGroup)
        {
            iGroups.Remove(aGroup);
            return !iGroups.Values.GetEnumerator().MoveNext();
        }

        public void SetStandby(bool aValue)
        {
            foreach (ITopology4Group group in iGroups.Values)
            {
                group.SetStandby(aValue);
            }
        }

        public void Dispose()
        {
            iGroups.Dispose();
        }
    }
}
