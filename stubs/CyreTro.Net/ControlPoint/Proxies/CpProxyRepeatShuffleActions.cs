// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// repeat and shuffle members that the av.cyretro.org player proxies share, own code written from
// their callers in 020. See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    /// <summary>
    /// Base of the player proxies that also repeat and shuffle.
    /// </summary>
    public abstract class CpProxyRepeatShuffleActions : CpProxyTransportActions
    {
        protected CpProxyRepeatShuffleActions(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyRepeatChanged(Action aChanged) => SetPropertyChanged("Repeat", aChanged);
        public bool PropertyRepeat() => Property<bool>("Repeat");
        public void SetPropertyShuffleChanged(Action aChanged) => SetPropertyChanged("Shuffle", aChanged);
        public bool PropertyShuffle() => Property<bool>("Shuffle");

        public void BeginSetRepeat(bool aValue, CallbackAsyncComplete aCallback) => BeginAction("SetRepeat", aCallback, aValue);
        public void EndSetRepeat(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSetShuffle(bool aValue, CallbackAsyncComplete aCallback) => BeginAction("SetShuffle", aCallback, aValue);
        public void EndSetShuffle(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
    }
}
