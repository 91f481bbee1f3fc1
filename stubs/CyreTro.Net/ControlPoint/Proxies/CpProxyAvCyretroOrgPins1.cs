// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org Pins service version 1, own code written from its callers in 020.
// See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint.Proxies
{
    /// <summary>
    /// IdArray is a JSON array of pin ids, 0 for an empty slot: the device slots first
    /// (DeviceMax of them), then the account slots (AccountMax). Modes is a JSON string or array.
    /// ReadList takes a JSON array of ids and answers a JSON array of pins.
    /// </summary>
    public interface ICpProxyAvCyretroOrgPins1 : ICpProxy
    {
        void SetPropertyIdArrayChanged(Action aIdArrayChanged);
        void SetPropertyAccountMaxChanged(Action aAccountMaxChanged);
        void SetPropertyCloudConnectedChanged(Action aCloudConnectedChanged);
        string PropertyIdArray();
        uint PropertyDeviceMax();
        uint PropertyAccountMax();
        string PropertyModes();
        bool PropertyCloudConnected();
        void BeginInvokeId(uint aId, CpProxy.CallbackAsyncComplete aCallback);
        void EndInvokeId(IntPtr aAsyncHandle);
        void BeginInvokeIndex(uint aIndex, CpProxy.CallbackAsyncComplete aCallback);
        void EndInvokeIndex(IntPtr aAsyncHandle);
        void BeginSetDevice(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, string aArtworkUri, bool aShuffle, CpProxy.CallbackAsyncComplete aCallback);
        void EndSetDevice(IntPtr aAsyncHandle);
        void BeginSetAccount(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, string aArtworkUri, bool aShuffle, CpProxy.CallbackAsyncComplete aCallback);
        void EndSetAccount(IntPtr aAsyncHandle);
        void BeginClear(uint aId, CpProxy.CallbackAsyncComplete aCallback);
        void EndClear(IntPtr aAsyncHandle);
        void BeginSwap(uint aIndex1, uint aIndex2, CpProxy.CallbackAsyncComplete aCallback);
        void EndSwap(IntPtr aAsyncHandle);
        void BeginReadList(string aIds, CpProxy.CallbackAsyncComplete aCallback);
        void EndReadList(IntPtr aAsyncHandle, out string aList);
    }

    public class CpProxyAvCyretroOrgPins1 : CpProxy, ICpProxyAvCyretroOrgPins1
    {
        public CpProxyAvCyretroOrgPins1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SetPropertyIdArrayChanged(Action aIdArrayChanged)
        {
            SetPropertyChanged("IdArray", aIdArrayChanged);
        }

        public void SetPropertyAccountMaxChanged(Action aAccountMaxChanged)
        {
            SetPropertyChanged("AccountMax", aAccountMaxChanged);
        }

        public void SetPropertyCloudConnectedChanged(Action aCloudConnectedChanged)
        {
            SetPropertyChanged("CloudConnected", aCloudConnectedChanged);
        }

        public string PropertyIdArray()
        {
            return Property<string>("IdArray");
        }

        public uint PropertyDeviceMax()
        {
            return Property<uint>("DeviceMax");
        }

        public uint PropertyAccountMax()
        {
            return Property<uint>("AccountMax");
        }

        public string PropertyModes()
        {
            return Property<string>("Modes");
        }

        public bool PropertyCloudConnected()
        {
            return Property<bool>("CloudConnected");
        }

        public void BeginInvokeId(uint aId, CallbackAsyncComplete aCallback)
        {
            BeginAction("InvokeId", aCallback, aId);
        }

        public void EndInvokeId(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginInvokeIndex(uint aIndex, CallbackAsyncComplete aCallback)
        {
            BeginAction("InvokeIndex", aCallback, aIndex);
        }

        public void EndInvokeIndex(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginSetDevice(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, string aArtworkUri, bool aShuffle, CallbackAsyncComplete aCallback)
        {
            BeginAction("SetDevice", aCallback, aIndex, aMode, aType, aUri, aTitle, aDescription, aArtworkUri, aShuffle);
        }

        public void EndSetDevice(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginSetAccount(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, string aArtworkUri, bool aShuffle, CallbackAsyncComplete aCallback)
        {
            BeginAction("SetAccount", aCallback, aIndex, aMode, aType, aUri, aTitle, aDescription, aArtworkUri, aShuffle);
        }

        public void EndSetAccount(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginClear(uint aId, CallbackAsyncComplete aCallback)
        {
            BeginAction("Clear", aCallback, aId);
        }

        public void EndClear(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginSwap(uint aIndex1, uint aIndex2, CallbackAsyncComplete aCallback)
        {
            BeginAction("Swap", aCallback, aIndex1, aIndex2);
        }

        public void EndSwap(IntPtr aAsyncHandle)
        {
            EndAction(aAsyncHandle);
        }

        public void BeginReadList(string aIds, CallbackAsyncComplete aCallback)
        {
            BeginAction("ReadList", aCallback, aIds);
        }

        public void EndReadList(IntPtr aAsyncHandle, out string aList)
        {
            aList = (string)EndAction(aAsyncHandle)[0];
        }
    }
}
