/*
 * Presents a version-1 cloud proxy through the version-2 interface so callers written for version
 * 2 can drive an older service. Calls that exist in both versions, including actions, properties,
 * change handlers and subscription, go straight to the wrapped proxy, whose callbacks and handles
 * reach the caller unchanged. The account-id members are answered inside the adapter with empty
 * results and never reach the wrapped proxy. Disposing the adapter also disposes the wrapped
 * proxy, so the adapter owns it.
 */
using System;

using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;

namespace CyreTro.Net.ControlPoint.Proxies
{
    internal class CpProxyPeldevioCoUkCloud1To2Adapter : ICpProxyPeldevioCoUkCloud2, IDisposable
    {
        /// <summary>
        /// The version-1 proxy that receives every forwarded call. It is also disposed when the
        /// adapter is disposed.
        /// </summary>
        private readonly ICpProxyPeldevioCoUkCloud1 v1Service;

        /// <summary>
        /// Stores the proxy without checking or copying it. Whoever passes it in hands its disposal
        /// over to this adapter.
        /// </summary>
        public CpProxyPeldevioCoUkCloud1To2Adapter(ICpProxyPeldevioCoUkCloud1 v1Service)
        {
            this.v1Service = v1Service;
        }

        public void BeginGetChallengeResponse(string aChallenge, CpProxy.CallbackAsyncComplete aCallback)
        {
            v1Service.BeginGetChallengeResponse(aChallenge, aCallback);
        }

        public void BeginGetConnected(CpProxy.CallbackAsyncComplete aCallback)
        {
            v1Service.BeginGetConnected(aCallback);
        }

        public void BeginGetPublicKey(CpProxy.CallbackAsyncComplete aCallback)
        {
            v1Service.BeginGetPublicKey(aCallback);
        }

        public void BeginSetAssociated(byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aAssociated, CpProxy.CallbackAsyncComplete aCallback)
        {
            v1Service.BeginSetAssociated(aAesKeyRsaEncrypted, aInitVectorRsaEncrypted, aTokenAesEncrypted, aAssociated, aCallback);
        }

        public void EndGetChallengeResponse(IntPtr aAsyncHandle, out string aResponse)
        {
            v1Service.EndGetChallengeResponse(aAsyncHandle, out aResponse);
        }

        public void EndGetConnected(IntPtr aAsyncHandle, out bool aConnected)
        {
            v1Service.EndGetConnected(aAsyncHandle, out aConnected);
        }

        public void EndGetPublicKey(IntPtr aAsyncHandle, out string aPublicKey)
        {
            v1Service.EndGetPublicKey(aAsyncHandle, out aPublicKey);
        }

        public void EndSetAssociated(IntPtr aAsyncHandle)
        {
            v1Service.EndSetAssociated(aAsyncHandle);
        }

        public string PropertyAssociationStatus()
        {
            return v1Service.PropertyAssociationStatus();
        }

        public bool PropertyConnected()
        {
            return v1Service.PropertyConnected();
        }

        public string PropertyPublicKey()
        {
            return v1Service.PropertyPublicKey();
        }

        public void SetPropertyAssociationStatusChanged(Action aAssociationStatusChanged)
        {
            v1Service.SetPropertyAssociationStatusChanged(aAssociationStatusChanged);
        }

        public void SetPropertyChanged(Action aPropertyChanged)
        {
            v1Service.SetPropertyChanged(aPropertyChanged);
        }

        public void SetPropertyConnectedChanged(Action aConnectedChanged)
        {
            v1Service.SetPropertyConnectedChanged(aConnectedChanged);
        }

        public void SetPropertyInitialEvent(Action aInitialEvent)
        {
            v1Service.SetPropertyInitialEvent(aInitialEvent);
        }

        public void SetPropertyPublicKeyChanged(Action aPublicKeyChanged)
        {
            v1Service.SetPropertyPublicKeyChanged(aPublicKeyChanged);
        }

        public void Subscribe()
        {
            v1Service.Subscribe();
        }

        public void SyncGetChallengeResponse(string aChallenge, out string aResponse)
        {
            v1Service.SyncGetChallengeResponse(aChallenge, out aResponse);
        }

        public void SyncGetConnected(out bool aConnected)
        {
            v1Service.SyncGetConnected(out aConnected);
        }

        public void SyncGetPublicKey(out string aPublicKey)
        {
            v1Service.SyncGetPublicKey(out aPublicKey);
        }

        public void SyncSetAssociated(byte[] aAesKeyRsaEncrypted, byte[] aInitVectorRsaEncrypted, byte[] aTokenAesEncrypted, bool aAssociated)
        {
            v1Service.SyncSetAssociated(aAesKeyRsaEncrypted, aInitVectorRsaEncrypted, aTokenAesEncrypted, aAssociated);
        }

        public void Unsubscribe()
        {
            v1Service.Unsubscribe();
        }

        /// <summary>
        /// Reports an empty string, so version-2 callers get no account id.
        /// </summary>
        public string PropertyAccountId() { return String.Empty; }

        /// <summary>
        /// Discards the handler, so it is never invoked by this adapter.
        /// </summary>
        public void SetPropertyAccountIdChanged(Action accountIdChanged) { }

        public void SyncGetAccountId(out string aAccountId) { aAccountId = String.Empty; }

        /// <summary>
        /// Runs the callback at once on the caller's thread, before this method returns, with a
        /// zero handle. A caller that passes the handle on to EndGetAccountId gets an empty id,
        /// because that method ignores it.
        /// </summary>
        public void BeginGetAccountId(CpProxy.CallbackAsyncComplete aCallback) { aCallback(IntPtr.Zero); }

        /// <summary>
        /// Ignores the handle and returns an empty string, matching SyncGetAccountId.
        /// </summary>
        public void EndGetAccountId(IntPtr aAsyncHandle, out string aAccountId) { aAccountId = string.Empty; }

        #region IDisposable Members

        public void Dispose()
        {
            // Runs the managed cleanup path. GC.SuppressFinalize then tells the runtime that
            // finalization is not needed for this instance or for derived instances.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does anything. The finalizer path (false) leaves the wrapped
        /// proxy alone. There is no guard, so each call to Dispose forwards to the wrapped proxy
        /// again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                v1Service.Dispose();
            }
        }

        #endregion
    }
}
