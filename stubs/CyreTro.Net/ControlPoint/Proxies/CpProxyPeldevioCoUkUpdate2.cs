// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the peldevio.co.uk Update service version 2, own code written from its callers in
// 020. See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    /// <summary>
    /// The statuses are JSON. The actions ending in 2 answer a transaction id.
    /// </summary>
    public interface ICpProxyPeldevioCoUkUpdate2 : ICpProxy
    {
        void SetPropertySoftwareStatusChanged(Action aSoftwareStatusChanged);
        void SetPropertyExecutorStatusChanged(Action aExecutorStatusChanged);
        void SetPropertyJobStatusChanged(Action aJobStatusChanged);
        string PropertySoftwareStatus();
        string PropertyExecutorStatus();
        string PropertyJobStatus();
        void BeginApply(CpProxy.CallbackAsyncComplete aCallback);
        void EndApply(IntPtr aAsyncHandle);
        void BeginApply2(CpProxy.CallbackAsyncComplete aCallback);
        void EndApply2(IntPtr aAsyncHandle, out uint aTransactionId);
        void BeginCheckNow(CpProxy.CallbackAsyncComplete aCallback);
        void EndCheckNow(IntPtr aAsyncHandle);
        void BeginPushManifest(string aUri, CpProxy.CallbackAsyncComplete aCallback);
        void EndPushManifest(IntPtr aAsyncHandle);
        void BeginPushManifest2(string aUri, CpProxy.CallbackAsyncComplete aCallback);
        void EndPushManifest2(IntPtr aAsyncHandle, out uint aTransactionId);
        void BeginRecover(CpProxy.CallbackAsyncComplete aCallback);
        void EndRecover(IntPtr aAsyncHandle);
        void BeginRecover2(CpProxy.CallbackAsyncComplete aCallback);
        void EndRecover2(IntPtr aAsyncHandle, out uint aTransactionId);
    }

    public class CpProxyPeldevioCoUkUpdate2 : CpProxy, ICpProxyPeldevioCoUkUpdate2
    {
        public CpProxyPeldevioCoUkUpdate2(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertySoftwareStatusChanged(Action aSoftwareStatusChanged)
        {
            SetPropertyChanged("SoftwareStatus", aSoftwareStatusChanged);
        }

        public void SetPropertyExecutorStatusChanged(Action aExecutorStatusChanged)
        {
            SetPropertyChanged("ExecutorStatus", aExecutorStatusChanged);
        }

        public void SetPropertyJobStatusChanged(Action aJobStatusChanged)
        {
            SetPropertyChanged("JobStatus", aJobStatusChanged);
        }

        public string PropertySoftwareStatus()
        {
            return Property<string>("SoftwareStatus");
        }

        public string PropertyExecutorStatus()
        {
            return Property<string>("ExecutorStatus");
        }

        public string PropertyJobStatus()
        {
            return Property<string>("JobStatus");
        }

        public void BeginApply(CallbackAsyncComplete aCallback)
        {
            BeginAction("Apply", aCallback);
        }

        public void EndApply(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginApply2(CallbackAsyncComplete aCallback)
        {
            BeginAction("Apply2", aCallback);
        }

        public void EndApply2(IntPtr aAsyncHandle, out uint aTransactionId)
        {
            aTransactionId = (uint)EndAction(aAsyncHandle)[0];
        }

        public void BeginCheckNow(CallbackAsyncComplete aCallback)
        {
            BeginAction("CheckNow", aCallback);
        }

        public void EndCheckNow(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginPushManifest(string aUri, CallbackAsyncComplete aCallback)
        {
            BeginAction("PushManifest", aCallback, aUri);
        }

        public void EndPushManifest(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginPushManifest2(string aUri, CallbackAsyncComplete aCallback)
        {
            BeginAction("PushManifest2", aCallback, aUri);
        }

        public void EndPushManifest2(IntPtr aAsyncHandle, out uint aTransactionId)
        {
            aTransactionId = (uint)EndAction(aAsyncHandle)[0];
        }

        public void BeginRecover(CallbackAsyncComplete aCallback)
        {
            BeginAction("Recover", aCallback);
        }

        public void EndRecover(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginRecover2(CallbackAsyncComplete aCallback)
        {
            BeginAction("Recover2", aCallback);
        }

        public void EndRecover2(IntPtr aAsyncHandle, out uint aTransactionId)
        {
            aTransactionId = (uint)EndAction(aAsyncHandle)[0];
        }
    }
}
