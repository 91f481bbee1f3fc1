/*
 * Reads a control-point device's Upnp.Location attribute, ignoring whether the lookup succeeded,
 * and returns whatever the out value holds.
 */
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;

namespace CyreTro.Os.Extensions
{
    public static class ICpDeviceExtensions
    {
        public static string GetLocation(this ICpDevice device)
        {
            device.GetAttribute("Upnp.Location", out string location);
            return location;
        }
    }
}
