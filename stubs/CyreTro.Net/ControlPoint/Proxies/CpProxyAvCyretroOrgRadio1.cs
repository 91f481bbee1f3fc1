// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Radio version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgRadio1 : CpProxyTransportActions
    {
        public CpProxyAvCyretroOrgRadio1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyIdChanged(Action aChanged) => SetPropertyChanged("Id", aChanged);
        public uint PropertyId() => Property<uint>("Id");
        /// <summary>
        /// The ids of the presets, separated by spaces.
        /// </summary>
        public void SetPropertyIdArrayChanged(Action aChanged) => SetPropertyChanged("IdArray", aChanged);
        public string PropertyIdArray() => Property<string>("IdArray");

        public void BeginSetId(uint aId, string aUri, CallbackAsyncComplete aCallback) => BeginAction("SetId", aCallback, aId, aUri);
        public void EndSetId(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSetChannel(string aUri, string aMetadata, CallbackAsyncComplete aCallback) => BeginAction("SetChannel", aCallback, aUri, aMetadata);
        public void EndSetChannel(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        /// <summary>
        /// Answers with a JSON array of the presets' Id, Uri and Metadata (a serialized media datum).
        /// </summary>
        public void BeginReadList(string aIds, CallbackAsyncComplete aCallback) => BeginAction("ReadList", aCallback, aIds);
        public string EndReadList(IntPtr aAsyncHandle) => (string)EndAction(aAsyncHandle)[0];
    }
}
