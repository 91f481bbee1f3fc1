/*
 * A per-device view of a ServiceVolkano: the identity strings are the service's plain values, and
 * the two boot commands return its tasks.
 */
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Every member forwards to the shared ServiceVolkano.
    /// </summary>
    public class ProxyVolkano : Proxy<ServiceVolkano>, IProxyVolkano
    {
        public ProxyVolkano(ServiceVolkano aService, IDevice aDevice)
            : base(aService, aDevice)
        {
        }

        public string MacAddress => service.MacAddress;
        public string ProductId => service.ProductId;
        public string SoftwareVersion => service.SoftwareVersion;

        /// <summary>
        /// Both boot commands pass straight through; the proxy adds no checks.
        /// </summary>
        public Task BootToFallback() => service.BootToFallback();

        public Task BootToMain() => service.BootToMain();
    }
}
