// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint): own code written
// from its callers in 020. See the README's "Stand-ins".
namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// A device found on the network. Attributes are read by key, e.g. "Upnp.Location" or
    /// "Upnp.Service.&lt;domain&gt;.&lt;type&gt;", whose value is the service version. A caller
    /// that keeps the device beyond a callback holds a reference for that time.
    /// </summary>
    public interface ICpDevice
    {
        string Udn();
        bool GetAttribute(string aKey, out string aValue);
        void AddRef();
        void RemoveRef();
    }
}
