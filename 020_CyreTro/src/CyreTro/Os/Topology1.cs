using System;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The first topology layer: a product proxy onto each device with a Product service.
    /// </summary>
    public class Topology1 : TopologyLayer<IDevice, IProxyProduct>
    {
        public Topology1(ITopologyNetwork aNetwork, meldaTo.ILog aLog)
            : base(aNetwork, () => aNetwork.Create<IProxyProduct>(), aLog)
        {
        }

        public IWatchableUnordered<IProxyProduct> Products
        {
            get { return Items; }
        }

        protected override void Create(IDevice aItem, Action<IProxyProduct> aMade, CancellationToken aCancel)
        {
            aItem.Create(aMade, aCancel);
        }
    }
}
