// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Cloud service version 2, own code written from its callers in 020.
// See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    /// <summary>
    /// Version 1 plus the id of the cloud account the device is associated with.
    /// </summary>
    public interface ICpProxyPeldevioCoUkCloud2 : ICpProxyPeldevioCoUkCloud1
    {
        void SetPropertyAccountIdChanged(Action aAccountIdChanged);
        string PropertyAccountId();
        void BeginGetAccountId(CpProxy.CallbackAsyncComplete aCallback);
        void EndGetAccountId(IntPtr aAsyncHandle, out string aAccountId);
        void SyncGetAccountId(out string aAccountId);
    }

    public class CpProxyPeldevioCoUkCloud2 : CpProxyPeldevioCoUkCloud1, ICpProxyPeldevioCoUkCloud2
    {
        public CpProxyPeldevioCoUkCloud2(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyAccountIdChanged(Action aAccountIdChanged)
        {
            SetPropertyChanged("AccountId", aAccountIdChanged);
        }

        public string PropertyAccountId()
        {
            return Property<string>("AccountId");
        }

        public void BeginGetAccountId(CallbackAsyncComplete aCallback)
        {
            BeginAction("GetAccountId", aCallback);
        }

        public void EndGetAccountId(IntPtr aAsyncHandle, out string aAccountId)
        {
            aAccountId = (string)EndAction(aAsyncHandle)[0];
        }

        public void SyncGetAccountId(out string aAccountId)
        {
            aAccountId = (string)SyncAction("GetAccountId")[0];
        }
    }
}
