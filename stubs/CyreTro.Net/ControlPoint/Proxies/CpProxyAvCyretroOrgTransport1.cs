// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Transport version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgTransport1 : CpProxy
    {
        public CpProxyAvCyretroOrgTransport1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyTransportStateChanged(Action aChanged) => SetPropertyChanged("TransportState", aChanged);
        public string PropertyTransportState() => Property<string>("TransportState");
        public void SetPropertyRepeatChanged(Action aChanged) => SetPropertyChanged("Repeat", aChanged);
        public bool PropertyRepeat() => Property<bool>("Repeat");
        public void SetPropertyShuffleChanged(Action aChanged) => SetPropertyChanged("Shuffle", aChanged);
        public bool PropertyShuffle() => Property<bool>("Shuffle");
        public void SetPropertyCanPauseChanged(Action aChanged) => SetPropertyChanged("CanPause", aChanged);
        public bool PropertyCanPause() => Property<bool>("CanPause");
        public void SetPropertyCanSeekChanged(Action aChanged) => SetPropertyChanged("CanSeek", aChanged);
        public bool PropertyCanSeek() => Property<bool>("CanSeek");
        public void SetPropertyCanSkipNextChanged(Action aChanged) => SetPropertyChanged("CanSkipNext", aChanged);
        public bool PropertyCanSkipNext() => Property<bool>("CanSkipNext");
        public void SetPropertyCanSkipPreviousChanged(Action aChanged) => SetPropertyChanged("CanSkipPrevious", aChanged);
        public bool PropertyCanSkipPrevious() => Property<bool>("CanSkipPrevious");

        public void BeginPlay(CallbackAsyncComplete aCallback) => BeginAction("Play", aCallback);
        public void EndPlay(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginPause(CallbackAsyncComplete aCallback) => BeginAction("Pause", aCallback);
        public void EndPause(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginStop(CallbackAsyncComplete aCallback) => BeginAction("Stop", aCallback);
        public void EndStop(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSkipPrevious(CallbackAsyncComplete aCallback) => BeginAction("SkipPrevious", aCallback);
        public void EndSkipPrevious(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSkipNext(CallbackAsyncComplete aCallback) => BeginAction("SkipNext", aCallback);
        public void EndSkipNext(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSeekSecondAbsolute(uint aValue, CallbackAsyncComplete aCallback) => BeginAction("SeekSecondAbsolute", aCallback, aValue);
        public void EndSeekSecondAbsolute(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSeekSecondRelative(int aValue, CallbackAsyncComplete aCallback) => BeginAction("SeekSecondRelative", aCallback, aValue);
        public void EndSeekSecondRelative(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSetRepeat(bool aValue, CallbackAsyncComplete aCallback) => BeginAction("SetRepeat", aCallback, aValue);
        public void EndSetRepeat(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSetShuffle(bool aValue, CallbackAsyncComplete aCallback) => BeginAction("SetShuffle", aCallback, aValue);
        public void EndSetShuffle(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
    }
}
