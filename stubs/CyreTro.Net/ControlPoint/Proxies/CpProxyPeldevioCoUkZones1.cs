// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Zones version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyPeldevioCoUkZones1 : ICpProxy
    {
        void SetPropertyMappingsChanged(Action aChanged);
        /// <summary>
        /// The zone master's routes as a JSON array of {"input": udn, "output": udn}.
        /// </summary>
        string PropertyMappings();
    }

    public class CpProxyPeldevioCoUkZones1 : CpProxy, ICpProxyPeldevioCoUkZones1
    {
        public CpProxyPeldevioCoUkZones1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyMappingsChanged(Action aChanged) => SetPropertyChanged("Mappings", aChanged);
        public string PropertyMappings() => Property<string>("Mappings");
    }
}
