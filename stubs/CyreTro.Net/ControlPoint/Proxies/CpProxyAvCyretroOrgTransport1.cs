// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Transport version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgTransport1 : CpProxyRepeatShuffleActions
    {
        public CpProxyAvCyretroOrgTransport1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyCanPauseChanged(Action aChanged) => SetPropertyChanged("CanPause", aChanged);
        public bool PropertyCanPause() => Property<bool>("CanPause");
        public void SetPropertyCanSeekChanged(Action aChanged) => SetPropertyChanged("CanSeek", aChanged);
        public bool PropertyCanSeek() => Property<bool>("CanSeek");
        public void SetPropertyCanSkipNextChanged(Action aChanged) => SetPropertyChanged("CanSkipNext", aChanged);
        public bool PropertyCanSkipNext() => Property<bool>("CanSkipNext");
        public void SetPropertyCanSkipPreviousChanged(Action aChanged) => SetPropertyChanged("CanSkipPrevious", aChanged);
        public bool PropertyCanSkipPrevious() => Property<bool>("CanSkipPrevious");

        public void BeginSkipPrevious(CallbackAsyncComplete aCallback) => BeginAction("SkipPrevious", aCallback);
        public void EndSkipPrevious(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSkipNext(CallbackAsyncComplete aCallback) => BeginAction("SkipNext", aCallback);
        public void EndSkipNext(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
    }
}
