/*
 * Lists the device's active IPv4 network interfaces. Each call of GetAllNetworkInterfaces or
 * Current queries the operating system afresh through Read, so no state is kept between calls and
 * each result reflects the adapters present at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CyreTro.Xen
{
    /// <summary>
    /// INetworkInfo over System.Net.NetworkInformation: the interfaces that are up and have an
    /// IPv4 address, each with its first such address. Current is the first of them that is not
    /// loopback.
    /// </summary>
    public class NetworkInfo : INetworkInfo
    {
        public IEnumerable<INetworkInfoModel> GetAllNetworkInterfaces()
        {
            // ToList runs the lazy Read once, so a caller that enumerates the result twice sees
            // one snapshot rather than querying the adapters again.
            return Read().Select(n => n.Model).ToList();
        }

        public INetworkInfoModel Current
        {
            get
            {
                return Read().Where(n => n.Adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(n => n.Model).FirstOrDefault();
            }
        }

        private static IEnumerable<(NetworkInterface Adapter, INetworkInfoModel Model)> Read()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }
                // An adapter with only IPv6 addresses is skipped, so it appears neither in the
                // list nor as Current.
                UnicastIPAddressInformation address = adapter.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                {
                    // Each address byte becomes two upper-case hex digits joined by colons: bytes
                    // 0x00 and 0x1A give "00:1A".
                    string mac = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                    yield return (adapter, new NetworkInfoModel(address.Address.ToString(), mac, address.IPv4Mask.ToString()));
                }
            }
        }
    }
}
