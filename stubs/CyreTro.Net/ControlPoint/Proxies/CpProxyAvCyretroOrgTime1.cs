// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Time version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgTime1 : CpProxy
    {
        public CpProxyAvCyretroOrgTime1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertySecondsChanged(Action aChanged) => SetPropertyChanged("Seconds", aChanged);
        public uint PropertySeconds() => Property<uint>("Seconds");
        public void SetPropertyDurationChanged(Action aChanged) => SetPropertyChanged("Duration", aChanged);
        public uint PropertyDuration() => Property<uint>("Duration");
    }
}
