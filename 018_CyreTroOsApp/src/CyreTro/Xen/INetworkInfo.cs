using System.Collections.Generic;

namespace CyreTro.Xen
{
    /// <summary>
    /// The device's network interfaces.
    /// </summary>
    public interface INetworkInfo
    {
        IEnumerable<INetworkInfoModel> GetAllNetworkInterfaces();

        /// <summary>
        /// The interface the device is on now; null when it is on none.
        /// </summary>
        INetworkInfoModel Current { get; }
    }
}
