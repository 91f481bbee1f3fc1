/*
 * A per-device view of a ServiceProduct. Identity strings are the service's plain values, the
 * watchables are the service's own instances, and SetStandby and SetSourceIndex return the
 * service's tasks unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Every member forwards to the shared ServiceProduct.
    /// </summary>
    public class ProxyProduct : Proxy<ServiceProduct>, IProxyProduct
    {
        public ProxyProduct(ServiceProduct aService, IDevice aDevice)
            : base(aService, aDevice)
        {
        }

        /// <summary>
        /// Only the IWatchable members below report changes; these strings are read as they stand.
        /// </summary>
        public string Attributes => service.Attributes;
        public string ManufacturerName => service.ManufacturerName;
        public string ModelName => service.ModelName;
        public string ProductId => service.ProductId;
        public string ProductImageUri => service.ProductImageUri;
        public IWatchable<string> Room => service.Room;
        public IWatchable<string> Name => service.Name;
        public IWatchable<bool> Standby => service.Standby;
        public IWatchable<uint> SourceIndex => service.SourceIndex;
        public IWatchable<string> SourceXml => service.SourceXml;
        public IWatchable<IEnumerable<IProductSource>> Sources => service.Sources;

        public Task SetStandby(bool aValue) => service.SetStandby(aValue);

        public Task SetSourceIndex(uint aValue) => service.SetSourceIndex(aValue);
    }
}
