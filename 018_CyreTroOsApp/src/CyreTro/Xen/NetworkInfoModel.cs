/*
 * Holds an address, a MAC address and a subnet mask as strings, stored as given without parsing
 * and fixed once constructed.
 */
namespace CyreTro.Xen
{
    public class NetworkInfoModel : INetworkInfoModel
    {
        public NetworkInfoModel(string aIPAddress, string aMacAddress, string aSubnetMask)
        {
            IPAddress = aIPAddress;
            MacAddress = aMacAddress;
            SubnetMask = aSubnetMask;
        }

        public string IPAddress { get; private set; }
        public string MacAddress { get; private set; }
        public string SubnetMask { get; private set; }
    }
}
