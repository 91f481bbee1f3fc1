// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Cloud service version 1, own code written from its callers in 020.
// See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    /// <summary>
    /// Associates a device with a cloud account: the account token travels AES-encrypted, its key
    /// and init vector RSA-encrypted with the device's public key.
    /// </summary>
    public interface ICpProxyPeldevioCoUkCloud1 : ICpProxy
    {
        void SetPropertyAssociationStatusChanged(Action aAssociationStatusChanged);
        void SetPropertyConnectedChanged(Action aConnectedChanged);
        void SetPropertyPublicKeyChanged(Action aPublicKeyChanged);
        string PropertyAssociationStatus();
        bool PropertyConnected();
        string PropertyPublicKey();
        void BeginGetChallengeResponse(string aChallenge, CpProxy.CallbackAsyncComplete aCallback);
        void EndGetChallengeResponse(IntPtr aAsyncHandle, out string aResponse);
        void SyncGetChallengeResponse(string aChallenge, out string aResponse);
        void BeginGetConnected(CpProxy.CallbackAsyncComplete aCallback);
        void EndGetConnected(IntPtr aAsyncHandle, out bool aConnected);
        void SyncGetConnected(out bool aConnected);
        void BeginGetPublicKey(CpProxy.CallbackAsyncComplete aCallback);
        void EndGetPublicKey(IntPtr aAsyncHandle, out string aPublicKey);
        void SyncGetPublicKey(out string aPublicKey);
        void BeginSetAssociated(byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aAssociated, CpProxy.CallbackAsyncComplete aCallback);
        void EndSetAssociated(IntPtr aAsyncHandle);
        void SyncSetAssociated(byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aAssociated);
    }

    public class CpProxyPeldevioCoUkCloud1 : CpProxy, ICpProxyPeldevioCoUkCloud1
    {
        public CpProxyPeldevioCoUkCloud1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyAssociationStatusChanged(Action aAssociationStatusChanged)
        {
            SetPropertyChanged("AssociationStatus", aAssociationStatusChanged);
        }

        public void SetPropertyConnectedChanged(Action aConnectedChanged)
        {
            SetPropertyChanged("Connected", aConnectedChanged);
        }

        public void SetPropertyPublicKeyChanged(Action aPublicKeyChanged)
        {
            SetPropertyChanged("PublicKey", aPublicKeyChanged);
        }

        public string PropertyAssociationStatus()
        {
            return Property<string>("AssociationStatus");
        }

        public bool PropertyConnected()
        {
            return Property<bool>("Connected");
        }

        public string PropertyPublicKey()
        {
            return Property<string>("PublicKey");
        }

        public void BeginGetChallengeResponse(string aChallenge, CallbackAsyncComplete aCallback)
        {
            BeginAction("GetChallengeResponse", aCallback, aChallenge);
        }

        public void EndGetChallengeResponse(IntPtr aAsyncHandle, out string aResponse)
        {
            aResponse = (string)EndAction(aAsyncHandle)[0];
        }

        public void SyncGetChallengeResponse(string aChallenge, out string aResponse)
        {
            aResponse = (string)SyncAction("GetChallengeResponse", aChallenge)[0];
        }

        public void BeginGetConnected(CallbackAsyncComplete aCallback)
        {
            BeginAction("GetConnected", aCallback);
        }

        public void EndGetConnected(IntPtr aAsyncHandle, out bool aConnected)
        {
            aConnected = (bool)EndAction(aAsyncHandle)[0];
        }

        public void SyncGetConnected(out bool aConnected)
        {
            aConnected = (bool)SyncAction("GetConnected")[0];
        }

        public void BeginGetPublicKey(CallbackAsyncComplete aCallback)
        {
            BeginAction("GetPublicKey", aCallback);
        }

        public void EndGetPublicKey(IntPtr aAsyncHandle, out string aPublicKey)
        {
            aPublicKey = (string)EndAction(aAsyncHandle)[0];
        }

        public void SyncGetPublicKey(out string aPublicKey)
        {
            aPublicKey = (string)SyncAction("GetPublicKey")[0];
        }

        public void BeginSetAssociated(byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aAssociated, CallbackAsyncComplete aCallback)
        {
            BeginAction("SetAssociated", aCallback, aAesKeyRsaEncrypted, aInitVectorRsaEncrypted, aTokenAesEncrypted, aAssociated);
        }

        public void EndSetAssociated(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void SyncSetAssociated(byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aAssociated)
        {
            SyncAction("SetAssociated", aAesKeyRsaEncrypted, aInitVectorRsaEncrypted, aTokenAesEncrypted, aAssociated);
        }
    }
}
