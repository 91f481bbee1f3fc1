using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The sender that forwards a group's audio (ITopology4Group.Sender). A group that forwards
    /// none reports one that is not enabled, with no device.
    /// </summary>
    public interface ITopologySender
    {
        bool Enabled { get; }
        /// <summary>
        /// The device whose Sender service it is.
        /// </summary>
        IDevice Device { get; }
    }
}
