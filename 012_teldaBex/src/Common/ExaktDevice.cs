/*
 * Read-only view of an Exakt device, with a settable internal implementation that the devices
 * watcher fills.
 */
using CyreTro.Os.Exakt;

namespace teldaBex.Common
{
    public interface IExaktDevice
    {
        string Id { get; }
        bool IsInternal { get; }
    }

    internal class ExaktDevice : IExaktDevice
    {
        public string Id { get; set; }
        public bool IsInternal { get; set; }
    }
}
