// Stand-in for the maker's UPnP control point library (CyreTro.Net.Core): own code written from
// its callers (006 SupportMediaNetwork). See the README's "Stand-ins".
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CyreTro.Net.Core
{
    /// <summary>
    /// The IPv4 addresses of this machine's network interfaces that are up, read when the list is
    /// made. The loopback interface is left out unless the Library was created with
    /// IncludeLoopbackNetworkAdapter.
    /// </summary>
    public class SubnetList : IDisposable
    {
        readonly List<NetworkAdapter> iAdapters = new List<NetworkAdapter>();

        public SubnetList()
        {
            foreach (NetworkInterface nif in NetworkInterface.GetAllNetworkInterfaces())
            {
                bool loopback = nif.NetworkInterfaceType == NetworkInterfaceType.Loopback;
                if (nif.OperationalStatus == OperationalStatus.Down || (loopback && !Library.IncludeLoopback))
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation info in nif.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily == AddressFamily.InterNetwork && info.IPv4Mask != null)
                    {
                        iAdapters.Add(new NetworkAdapter(nif.Name, nif.Description, info.Address, info.IPv4Mask));
                    }
                }
            }
        }

        public uint Size()
        {
            return (uint)iAdapters.Count;
        }

        public NetworkAdapter SubnetAt(uint aIndex)
        {
            return iAdapters[(int)aIndex];
        }

        public void Dispose()
        {
            iAdapters.Clear();
        }
    }
}
