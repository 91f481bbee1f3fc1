// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Info version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgInfo1 : CpProxy
    {
        public CpProxyAvCyretroOrgInfo1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyMetadataChanged(Action aChanged) => SetPropertyChanged("Metadata", aChanged);
        public string PropertyMetadata() => Property<string>("Metadata");
        public void SetPropertyMetatextChanged(Action aChanged) => SetPropertyChanged("Metatext", aChanged);
        public string PropertyMetatext() => Property<string>("Metatext");
        public uint PropertyDuration() => Property<uint>("Duration");
        public uint PropertyBitRate() => Property<uint>("BitRate");
        public uint PropertyBitDepth() => Property<uint>("BitDepth");
        public uint PropertySampleRate() => Property<uint>("SampleRate");
        public bool PropertyLossless() => Property<bool>("Lossless");
        public string PropertyCodecName() => Property<string>("CodecName");
    }
}
