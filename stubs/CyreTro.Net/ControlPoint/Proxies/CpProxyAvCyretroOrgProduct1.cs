// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Product version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyAvCyretroOrgProduct1 : ICpProxy
    {
        void SetPropertyProductRoomChanged(Action aChanged);
        void SetPropertyProductNameChanged(Action aChanged);
        void SetPropertyStandbyChanged(Action aChanged);
        void SetPropertySourceIndexChanged(Action aChanged);
        void SetPropertySourceXmlChanged(Action aChanged);
        string PropertyManufacturerName();
        string PropertyModelName();
        string PropertyProductImageUri();
        /// <summary>
        /// The product's attributes, separated by single spaces.
        /// </summary>
        string PropertyAttributes();
        string PropertyProductRoom();
        string PropertyProductName();
        bool PropertyStandby();
        uint PropertySourceIndex();
        string PropertySourceXml();
        void SyncSetStandby(bool aValue);
        void SyncSetSourceIndex(uint aValue);
    }

    public class CpProxyAvCyretroOrgProduct1 : CpProxy, ICpProxyAvCyretroOrgProduct1
    {
        public CpProxyAvCyretroOrgProduct1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyProductRoomChanged(Action aChanged) => SetPropertyChanged("ProductRoom", aChanged);
        public void SetPropertyProductNameChanged(Action aChanged) => SetPropertyChanged("ProductName", aChanged);
        public void SetPropertyStandbyChanged(Action aChanged) => SetPropertyChanged("Standby", aChanged);
        public void SetPropertySourceIndexChanged(Action aChanged) => SetPropertyChanged("SourceIndex", aChanged);
        public void SetPropertySourceXmlChanged(Action aChanged) => SetPropertyChanged("SourceXml", aChanged);
        public string PropertyManufacturerName() => Property<string>("ManufacturerName");
        public string PropertyModelName() => Property<string>("ModelName");
        public string PropertyProductImageUri() => Property<string>("ProductImageUri");
        public string PropertyAttributes() => Property<string>("Attributes");
        public string PropertyProductRoom() => Property<string>("ProductRoom");
        public string PropertyProductName() => Property<string>("ProductName");
        public bool PropertyStandby() => Property<bool>("Standby");
        public uint PropertySourceIndex() => Property<uint>("SourceIndex");
        public string PropertySourceXml() => Property<string>("SourceXml");
        public void SyncSetStandby(bool aValue) => SyncAction("SetStandby", aValue);
        public void SyncSetSourceIndex(uint aValue) => SyncAction("SetSourceIndex", aValue);
    }
}
