// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Zones version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyPeldevioCoUkZones1 : CpProxy
    {
        public CpProxyPeldevioCoUkZones1(ICpDevice aDevice)
            : base(aDevice)
        {
        }
    }
}
