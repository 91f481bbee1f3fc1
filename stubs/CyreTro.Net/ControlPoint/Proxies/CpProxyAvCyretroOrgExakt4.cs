// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Exakt version 4 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyAvCyretroOrgExakt4 : ICpProxy
    {
        void SetPropertyDeviceListChanged(Action aDeviceListChanged);
        /// <summary>
        /// The devices of the Exakt group as XML.
        /// </summary>
        string PropertyDeviceList();
    }

    public class CpProxyAvCyretroOrgExakt4 : CpProxy, ICpProxyAvCyretroOrgExakt4
    {
        public CpProxyAvCyretroOrgExakt4(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyDeviceListChanged(Action aDeviceListChanged)
        {
            SetPropertyChanged("DeviceList", aDeviceListChanged);
        }

        public string PropertyDeviceList()
        {
            return Property<string>("DeviceList");
        }
    }
}
