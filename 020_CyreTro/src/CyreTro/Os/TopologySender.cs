using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A group's sender: the Sender service of a device, or, with no device, none.
    /// </summary>
    public class TopologySender : ITopologySender
    {
        public static readonly TopologySender None = new TopologySender(null);

        public TopologySender(IDevice aDevice)
        {
            Device = aDevice;
        }

        public bool Enabled => Device != null;
        public IDevice Device { get; }
    }
}
