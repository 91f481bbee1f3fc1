// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Volkano version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyPeldevioCoUkVolkano1 : ICpProxy
    {
        void SyncMacAddress(out string aMacAddress);
        void SyncProductId(out string aProductId);
        void SyncSoftwareVersion(out string aSoftwareVersion);
        void SyncBootToFallback();
        void SyncBootToMain();
    }

    public class CpProxyPeldevioCoUkVolkano1 : CpProxy, ICpProxyPeldevioCoUkVolkano1
    {
        public CpProxyPeldevioCoUkVolkano1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SyncMacAddress(out string aMacAddress) => aMacAddress = (string)SyncAction("MacAddress")[0];
        public void SyncProductId(out string aProductId) => aProductId = (string)SyncAction("ProductId")[0];
        public void SyncSoftwareVersion(out string aSoftwareVersion) => aSoftwareVersion = (string)SyncAction("SoftwareVersion")[0];
        public void SyncBootToFallback() => SyncAction("BootToFallback");
        public void SyncBootToMain() => SyncAction("BootToMain");
    }
}
