// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Volkano version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyPeldevioCoUkVolkano1 : ICpProxy
    {
    }

    public class CpProxyPeldevioCoUkVolkano1 : CpProxy, ICpProxyPeldevioCoUkVolkano1
    {
        public CpProxyPeldevioCoUkVolkano1(ICpDevice aDevice)
            : base(aDevice)
        {
        }
    }
}
