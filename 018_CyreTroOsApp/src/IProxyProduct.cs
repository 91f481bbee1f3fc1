using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a player's Product service: what the product is, the room it stands in, its
    /// standby state and its sources.
    /// </summary>
    public interface IProxyProduct : IProxy
    {
        /// <summary>
        /// The product's attributes, separated by single spaces (for example "Info Time Cloud").
        /// </summary>
        string Attributes { get; }
        string ManufacturerName { get; }
        string ModelName { get; }
        /// <summary>
        /// The Volkano service's product id; empty when the device has no Volkano service.
        /// </summary>
        string ProductId { get; }
        string ProductImageUri { get; }
        IWatchable<string> Room { get; }
        IWatchable<string> Name { get; }
        IWatchable<bool> Standby { get; }
        /// <summary>
        /// Index, in Sources, of the current source.
        /// </summary>
        IWatchable<uint> SourceIndex { get; }
        /// <summary>
        /// The source list as the device reports it: a SourceList element holding one Source
        /// element a source, each with Name, Type, Visible and SystemName.
        /// </summary>
        IWatchable<string> SourceXml { get; }
        /// <summary>
        /// SourceXml parsed, in the device's order.
        /// </summary>
        IWatchable<IEnumerable<IProductSource>> Sources { get; }
        Task SetStandby(bool aValue);
        Task SetSourceIndex(uint aValue);
    }
}
