// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Product version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgProduct1 : CpProxy
    {
        public CpProxyAvCyretroOrgProduct1(ICpDevice aDevice)
            : base(aDevice)
        {
        }
    }
}
