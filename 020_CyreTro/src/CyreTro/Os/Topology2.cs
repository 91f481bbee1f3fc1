using System;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The second topology layer: a group for each product, with its sources.
    /// </summary>
    public class Topology2 : TopologyLayer<IProxyProduct, ITopology2Group>
    {
        public Topology2(Topology1 aTopology1, meldaTo.ILog aLog)
            : base(aTopology1.Network, () => aTopology1.Products, aLog)
        {
        }

        public IWatchableUnordered<ITopology2Group> Groups
        {
            get { return Items; }
        }

        protected override void Create(IProxyProduct aItem, Action<ITopology2Group> aMade, CancellationToken aCancel)
        {
            aMade(new Topology2Group(aItem));
        }
    }
}
