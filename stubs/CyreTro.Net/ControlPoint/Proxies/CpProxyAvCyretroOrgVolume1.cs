// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Volume version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgVolume1 : CpProxy
    {
        public CpProxyAvCyretroOrgVolume1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyVolumeChanged(Action aChanged) => SetPropertyChanged("Volume", aChanged);
        public uint PropertyVolume() => Property<uint>("Volume");
        public void SetPropertyMuteChanged(Action aChanged) => SetPropertyChanged("Mute", aChanged);
        public bool PropertyMute() => Property<bool>("Mute");
        public void SetPropertyVolumeLimitChanged(Action aChanged) => SetPropertyChanged("VolumeLimit", aChanged);
        public uint PropertyVolumeLimit() => Property<uint>("VolumeLimit");

        public void BeginSetMute(bool aValue, CallbackAsyncComplete aCallback) => BeginAction("SetMute", aCallback, aValue);
        public void EndSetMute(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginVolumeInc(CallbackAsyncComplete aCallback) => BeginAction("VolumeInc", aCallback);
        public void EndVolumeInc(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginVolumeDec(CallbackAsyncComplete aCallback) => BeginAction("VolumeDec", aCallback);
        public void EndVolumeDec(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
    }
}
