// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org OAuth service version 1, own code written from its callers in 020.
// See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    /// <summary>
    /// SupportedServices is a JSON array of service ids and GetServiceStatus answers a JSON
    /// object. A token travels AES-encrypted, its key and init vector RSA-encrypted with the
    /// device's public key.
    /// </summary>
    public interface ICpProxyAvCyretroOrgOAuth1 : ICpProxy
    {
        void SetPropertyPublicKeyChanged(Action aPublicKeyChanged);
        void SetPropertyUpdateIdChanged(Action aUpdateIdChanged);
        string PropertyPublicKey();
        uint PropertyUpdateId();
        string PropertySupportedServices();
        void BeginGetServiceStatus(CpProxy.CallbackAsyncComplete aCallback);
        void EndGetServiceStatus(IntPtr aAsyncHandle, out string aServiceStatusJson);
        void BeginSetToken(string aServiceId, string aTokenId, byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aIsLongLived, CpProxy.CallbackAsyncComplete aCallback);
        void EndSetToken(IntPtr aAsyncHandle);
        void BeginClearToken(string aServiceId, string aTokenId, CpProxy.CallbackAsyncComplete aCallback);
        void EndClearToken(IntPtr aAsyncHandle);
        void BeginClearShortLivedToken(string aServiceId, string aTokenId, CpProxy.CallbackAsyncComplete aCallback);
        void EndClearShortLivedToken(IntPtr aAsyncHandle);
        void BeginClearLongLivedToken(string aServiceId, string aTokenId, CpProxy.CallbackAsyncComplete aCallback);
        void EndClearLongLivedToken(IntPtr aAsyncHandle);
        void BeginClearShortLivedTokens(string aServiceId, CpProxy.CallbackAsyncComplete aCallback);
        void EndClearShortLivedTokens(IntPtr aAsyncHandle);
        void BeginClearLongLivedTokens(string aServiceId, CpProxy.CallbackAsyncComplete aCallback);
        void EndClearLongLivedTokens(IntPtr aAsyncHandle);
        void BeginClearAllTokens(string aServiceId, CpProxy.CallbackAsyncComplete aCallback);
        void EndClearAllTokens(IntPtr aAsyncHandle);
    }

    public class CpProxyAvCyretroOrgOAuth1 : CpProxy, ICpProxyAvCyretroOrgOAuth1
    {
        public CpProxyAvCyretroOrgOAuth1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyPublicKeyChanged(Action aPublicKeyChanged)
        {
            SetPropertyChanged("PublicKey", aPublicKeyChanged);
        }

        public void SetPropertyUpdateIdChanged(Action aUpdateIdChanged)
        {
            SetPropertyChanged("UpdateId", aUpdateIdChanged);
        }

        public string PropertyPublicKey()
        {
            return Property<string>("PublicKey");
        }

        public uint PropertyUpdateId()
        {
            return Property<uint>("UpdateId");
        }

        public string PropertySupportedServices()
        {
            return Property<string>("SupportedServices");
        }

        public void BeginGetServiceStatus(CallbackAsyncComplete aCallback)
        {
            BeginAction("GetServiceStatus", aCallback);
        }

        public void EndGetServiceStatus(IntPtr aAsyncHandle, out string aServiceStatusJson)
        {
            aServiceStatusJson = (string)EndAction(aAsyncHandle)[0];
        }

        public void BeginSetToken(string aServiceId, string aTokenId, byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aIsLongLived, CallbackAsyncComplete aCallback)
        {
            BeginAction("SetToken", aCallback, aServiceId, aTokenId, aAesKeyRsaEncrypted, aInitVectorRsaEncrypted, aTokenAesEncrypted, aIsLongLived);
        }

        public void EndSetToken(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginClearToken(string aServiceId, string aTokenId, CallbackAsyncComplete aCallback)
        {
            BeginAction("ClearToken", aCallback, aServiceId, aTokenId);
        }

        public void EndClearToken(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginClearShortLivedToken(string aServiceId, string aTokenId, CallbackAsyncComplete aCallback)
        {
            BeginAction("ClearShortLivedToken", aCallback, aServiceId, aTokenId);
        }

        public void EndClearShortLivedToken(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginClearLongLivedToken(string aServiceId, string aTokenId, CallbackAsyncComplete aCallback)
        {
            BeginAction("ClearLongLivedToken", aCallback, aServiceId, aTokenId);
        }

        public void EndClearLongLivedToken(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginClearShortLivedTokens(string aServiceId, CallbackAsyncComplete aCallback)
        {
            BeginAction("ClearShortLivedTokens", aCallback, aServiceId);
        }

        public void EndClearShortLivedTokens(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginClearLongLivedTokens(string aServiceId, CallbackAsyncComplete aCallback)
        {
            BeginAction("ClearLongLivedTokens", aCallback, aServiceId);
        }

        public void EndClearLongLivedTokens(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginClearAllTokens(string aServiceId, CallbackAsyncComplete aCallback)
        {
            BeginAction("ClearAllTokens", aCallback, aServiceId);
        }

        public void EndClearAllTokens(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }
    }
}
