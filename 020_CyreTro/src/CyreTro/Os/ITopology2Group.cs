using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A group of the second topology layer: one product, with its room, standby and sources.
    /// </summary>
    public interface ITopology2Group
    {
        /// <summary>
        /// The device's UDN.
        /// </summary>
        string Id { get; }
        IEnumerable<string> Attributes { get; }
        string ModelName { get; }
        string ManufacturerName { get; }
        string ProductId { get; }
        string ProductImageUri { get; }
        IDevice Device { get; }
        IWatchable<string> Room { get; }
        IWatchable<string> Name { get; }
        IWatchable<bool> Standby { get; }
        IWatchable<uint> SourceIndex { get; }
        IWatchable<IEnumerable<IProductSource>> Sources { get; }
        void SetStandby(bool aValue);
        void SetSourceIndex(uint aValue);
    }
}
