// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// transport members that the av.cyretro.org player proxies share, own code written from their
// callers in 020. See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    /// <summary>
    /// Base of the player proxies: the transport state, play, pause, stop and seek by seconds.
    /// </summary>
    public abstract class CpProxyTransportActions : CpProxy
    {
        protected CpProxyTransportActions(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyTransportStateChanged(Action aChanged) => SetPropertyChanged("TransportState", aChanged);
        public string PropertyTransportState() => Property<string>("TransportState");

        public void BeginPlay(CallbackAsyncComplete aCallback) => BeginAction("Play", aCallback);
        public void EndPlay(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginPause(CallbackAsyncComplete aCallback) => BeginAction("Pause", aCallback);
        public void EndPause(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginStop(CallbackAsyncComplete aCallback) => BeginAction("Stop", aCallback);
        public void EndStop(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSeekSecondAbsolute(uint aValue, CallbackAsyncComplete aCallback) => BeginAction("SeekSecondAbsolute", aCallback, aValue);
        public void EndSeekSecondAbsolute(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSeekSecondRelative(int aValue, CallbackAsyncComplete aCallback) => BeginAction("SeekSecondRelative", aCallback, aValue);
        public void EndSeekSecondRelative(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
    }
}
