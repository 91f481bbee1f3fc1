// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Receiver version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgReceiver1 : CpProxy
    {
        public CpProxyAvCyretroOrgReceiver1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyTransportStateChanged(Action aChanged) => SetPropertyChanged("TransportState", aChanged);
        public string PropertyTransportState() => Property<string>("TransportState");
        public void SetPropertyMetadataChanged(Action aChanged) => SetPropertyChanged("Metadata", aChanged);
        public string PropertyMetadata() => Property<string>("Metadata");

        public void BeginPlay(CallbackAsyncComplete aCallback) => BeginAction("Play", aCallback);
        public void EndPlay(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginStop(CallbackAsyncComplete aCallback) => BeginAction("Stop", aCallback);
        public void EndStop(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSetSender(string aUri, string aMetadata, CallbackAsyncComplete aCallback) => BeginAction("SetSender", aCallback, aUri, aMetadata);
        public void EndSetSender(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
    }
}
