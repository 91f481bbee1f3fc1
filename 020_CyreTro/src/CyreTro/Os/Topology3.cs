using System;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The third topology layer: each group with its sender. A group whose device has a Sender
    /// service forwards its audio through it; the others report a sender that is not enabled.
    /// A receiver plays through its Receiver source, which the group's sources list.
    /// </summary>
    public class Topology3 : TopologyLayer<ITopology2Group, ITopology3Group>
    {
        public Topology3(Topology2 aTopology2, meldaTo.ILog aLog)
            : base(aTopology2.Network, () => aTopology2.Groups, aLog)
        {
        }

        public IWatchableUnordered<ITopology3Group> Groups
        {
            get { return Items; }
        }

        protected override void Create(ITopology2Group aItem, Action<ITopology3Group> aMade, CancellationToken aCancel)
        {
            bool sender = Network.Create<IProxySender>().Values.Contains(aItem.Device);
            ITopologySender value = sender ? new TopologySender(aItem.Device) : TopologySender.None;
            aMade(new Topology3Group(aItem, new Watchable<ITopologySender>(Network, "Sender", value)));
        }
    }
}
