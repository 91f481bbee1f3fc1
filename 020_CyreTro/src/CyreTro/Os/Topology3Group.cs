using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A third-layer group: the group below and its sender.
    /// </summary>
    public class Topology3Group : ITopology3Group
    {
        public Topology3Group(ITopology2Group aGroup, IWatchable<ITopologySender> aSender)
        {
            Group = aGroup;
            Sender = aSender;
        }

        public ITopology2Group Group { get; }
        public IWatchable<ITopologySender> Sender { get; }
    }
}
