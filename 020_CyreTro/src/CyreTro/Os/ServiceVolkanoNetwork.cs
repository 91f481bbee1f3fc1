using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Os
{
    /// <summary>
    /// Volkano service backed by the device's Volkano proxy. The values do not change while the
    /// device runs, so the subscribe reads them once, through actions.
    /// </summary>
    public class ServiceVolkanoNetwork : ServiceVolkano
    {
        private readonly ICpProxyPeldevioCoUkVolkano1 iService;

        public ServiceVolkanoNetwork(IInjectorDevice aDevice, ICpProxyPeldevioCoUkVolkano1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
        }

        protected override Task OnSubscribe() => Task.Run(() =>
        {
            iService.SyncMacAddress(out string macAddress);
            iService.SyncProductId(out string productId);
            iService.SyncSoftwareVersion(out string softwareVersion);
            MacAddress = macAddress;
            ProductId = productId;
            SoftwareVersion = softwareVersion;
        });

        public override Task BootToFallback() => Task.Run(() => iService.SyncBootToFallback());

        public override Task BootToMain() => Task.Run(() => iService.SyncBootToMain());

        public override void Dispose()
        {
            base.Dispose();
            iService.Dispose();
        }
    }
}
