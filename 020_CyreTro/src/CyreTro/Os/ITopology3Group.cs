using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A group of the third topology layer: a second-layer group with its sender.
    /// </summary>
    public interface ITopology3Group
    {
        ITopology2Group Group { get; }
        IWatchable<ITopologySender> Sender { get; }
    }
}
