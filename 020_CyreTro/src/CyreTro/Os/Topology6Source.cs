/*
 * Wraps one source of a group so it can be used where a room-level source is expected. Its
 * properties read through to the wrapped source, except Group and Device, which come from the
 * wrapping group, and selecting asks that group to select by the source's index.
 */
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A source of a room: a source of one of its groups.
    /// </summary>
    internal class Topology6Source : ITopologySource
    {
        private readonly Topology6Group iGroup;
        private readonly ITopology4Source iSource;

        public Topology6Source(Topology6Group aGroup, ITopology4Source aSource)
        {
            iGroup = aGroup;
            iSource = aSource;
        }

        public uint Index => iSource.Index;
        public string Name => iSource.Name;
        public string SystemName => iSource.SystemName;
        public string Type => iSource.Type;
        public bool Visible => iSource.Visible;
        public bool Enabled => iSource.Visible;
        public ITopologyGroup Group => iGroup;
        public IDevice Device => iGroup.Device;

        public void Select()
        {
            iGroup.Select(iSource.Index);
        }
    }
}
