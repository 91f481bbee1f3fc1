// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Sender version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgSender1 : CpProxy
    {
        public CpProxyAvCyretroOrgSender1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyMetadataChanged(Action aChanged) => SetPropertyChanged("Metadata", aChanged);
        public string PropertyMetadata() => Property<string>("Metadata");
    }
}
