/*
 * Presents a product proxy as a second-layer group. Every member except Attributes reads straight
 * through to the proxy, so watchables and product details stay live. SetStandby and SetSourceIndex
 * forward to the same proxy.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A second-layer group read from its product proxy.
    /// </summary>
    public class Topology2Group : ITopology2Group
    {
        private readonly IProxyProduct iProduct;

        public Topology2Group(IProxyProduct aProduct)
        {
            iProduct = aProduct;
            // Attributes are split once, on single spaces, when the group is built. "Info Time"
            // gives ["Info", "Time"], and an empty string gives one empty entry.
            Attributes = aProduct.Attributes.Split(' ');
        }

        /// <summary>
        /// A group's Id is its device's Udn.
        /// </summary>
        public string Id => iProduct.Device.Udn;
        public IEnumerable<string> Attributes { get; }
        public string ModelName => iProduct.ModelName;
        public string ManufacturerName => iProduct.ManufacturerName;
        public string ProductId => iProduct.ProductId;
        public string ProductImageUri => iProduct.ProductImageUri;
        public IDevice Device => iProduct.Device;
        public IWatchable<string> Room => iProduct.Room;
        public IWatchable<string> Name => iProduct.Name;
        public IWatchable<bool> Standby => iProduct.Standby;
        public IWatchable<uint> SourceIndex => iProduct.SourceIndex;
        public IWatchable<IEnumerable<IProductSource>> Sources => iProduct.Sources;

        public void SetStandby(bool aValue)
        {
            iProduct.SetStandby(aValue);
        }

        public void SetSourceIndex(uint aValue)
        {
            iProduct.SetSourceIndex(aValue);
        }
    }
}
