// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Privacy version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyPeldevioCoUkPrivacy1 : ICpProxy
    {
        void SetPropertyPolicyDetailsChanged(Action aPolicyDetailsChanged);
        /// <summary>
        /// The policy versions and the analytics and crash reporting choices as JSON.
        /// </summary>
        string PropertyPolicyDetails();
        void BeginSetPolicyDetails(string aPolicyDetails, CpProxy.CallbackAsyncComplete aCallback);
        void EndSetPolicyDetails(IntPtr aAsyncHandle);
    }

    public class CpProxyPeldevioCoUkPrivacy1 : CpProxy, ICpProxyPeldevioCoUkPrivacy1
    {
        public CpProxyPeldevioCoUkPrivacy1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyPolicyDetailsChanged(Action aPolicyDetailsChanged)
        {
            SetPropertyChanged("PolicyDetails", aPolicyDetailsChanged);
        }

        public string PropertyPolicyDetails()
        {
            return Property<string>("PolicyDetails");
        }

        public void BeginSetPolicyDetails(string aPolicyDetails, CallbackAsyncComplete aCallback)
        {
            BeginAction("SetPolicyDetails", aCallback, aPolicyDetails);
        }

        public void EndSetPolicyDetails(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }
    }
}
