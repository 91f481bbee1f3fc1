using System;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The sixth topology layer: each room as an ITopologyRoom, its groups arranged as a tree with
    /// the room's sources and standby.
    /// </summary>
    public class Topology6 : TopologyLayer<ITopology5Room, ITopologyRoom>, ITopology6
    {
        public Topology6(Topology5 aTopology5, meldaTo.ILog aLog)
            : base(aTopology5.Network, () => aTopology5.Rooms, aLog)
        {
        }

        public IWatchableUnordered<ITopologyRoom> Rooms
        {
            get { return Items; }
        }

        protected override void Create(ITopology5Room aItem, Action<ITopologyRoom> aMade, CancellationToken aCancel)
        {
            aMade(new Topology6Room(Network, aItem, iLog));
        }

        protected override void Destroy(ITopologyRoom aItem)
        {
            ((Topology6Room)aItem).Dispose();
        }
    }
}
