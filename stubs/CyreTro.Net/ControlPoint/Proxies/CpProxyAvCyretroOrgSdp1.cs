// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Sdp (disc player) version 1 service, own code written from its callers in 020. See the
// README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    public class CpProxyAvCyretroOrgSdp1 : CpProxyRepeatShuffleActions
    {
        public CpProxyAvCyretroOrgSdp1(ICpDevice aDevice) : base(aDevice) { }

        public void SetPropertyIdChanged(Action aChanged) => SetPropertyChanged("Id", aChanged);
        public uint PropertyId() => Property<uint>("Id");
        /// <summary>
        /// The ids of the disc's tracks, separated by spaces.
        /// </summary>
        public void SetPropertyIdArrayChanged(Action aChanged) => SetPropertyChanged("IdArray", aChanged);
        public string PropertyIdArray() => Property<string>("IdArray");

        public void BeginPrevious(CallbackAsyncComplete aCallback) => BeginAction("Previous", aCallback);
        public void EndPrevious(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginNext(CallbackAsyncComplete aCallback) => BeginAction("Next", aCallback);
        public void EndNext(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        public void BeginSeekId(uint aId, CallbackAsyncComplete aCallback) => BeginAction("SeekId", aCallback, aId);
        public void EndSeekId(IntPtr aAsyncHandle) => EndAction(aAsyncHandle);
        /// <summary>
        /// Answers with a JSON array of the tracks' Id, Uri and Metadata (a serialized media datum).
        /// </summary>
        public void BeginReadList(string aIds, CallbackAsyncComplete aCallback) => BeginAction("ReadList", aCallback, aIds);
        public string EndReadList(IntPtr aAsyncHandle) => (string)EndAction(aAsyncHandle)[0];
    }
}
