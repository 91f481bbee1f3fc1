// Stand-in for the maker's UPnP control point library (CyreTro.Net.Core): own code written from
// its callers (006 SupportMediaNetwork). See the README's "Stand-ins".
using System.Net;

namespace CyreTro.Net.Core
{
    /// <summary>
    /// One IPv4 address of a network interface of this machine. Addresses and subnets are uints
    /// with the first octet in the low byte, so 192.168.0.1 is 0x0100A8C0; the subnet is the
    /// address masked by the interface's netmask.
    /// </summary>
    public class NetworkAdapter
    {
        readonly string iName;
        readonly string iFullName;
        readonly uint iAddress;
        readonly uint iSubnet;

        internal NetworkAdapter(string aName, string aFullName, IPAddress aAddress, IPAddress aMask)
        {
            iName = aName;
            iFullName = aFullName;
            iAddress = ToUint(aAddress);
            iSubnet = iAddress & ToUint(aMask);
        }

        public string Name()
        {
            return iName;
        }

        public string FullName()
        {
            return iFullName;
        }

        public uint Address()
        {
            return iAddress;
        }

        public uint Subnet()
        {
            return iSubnet;
        }

        /// <summary>
        /// Callers hold a reference per cookie while they use the adapter. A managed adapter holds
        /// nothing to release, so counting is left to the garbage collector.
        /// </summary>
        public void AddRef(string aCookie)
        {
        }

        public void RemoveRef(string aCookie)
        {
        }

        static uint ToUint(IPAddress aAddress)
        {
            byte[] b = aAddress.GetAddressBytes();
            return (uint)(b[0] | (b[1] << 8) | (b[2] << 16) | (b[3] << 24));
        }
    }
}
