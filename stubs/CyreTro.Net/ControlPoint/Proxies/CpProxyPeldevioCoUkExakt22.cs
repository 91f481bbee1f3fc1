// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Exakt2 version 2 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyPeldevioCoUkExakt22 : ICpProxy
    {
        void SetPropertyDeviceListChanged(Action aDeviceListChanged);
        /// <summary>
        /// The devices of the Exakt group as a JSON array.
        /// </summary>
        string PropertyDeviceList();
    }

    public class CpProxyPeldevioCoUkExakt22 : CpProxy, ICpProxyPeldevioCoUkExakt22
    {
        public CpProxyPeldevioCoUkExakt22(ICpDevice aDevice)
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
