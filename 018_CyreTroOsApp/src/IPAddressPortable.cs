using System.Net;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An IP address as the portable code passes it around; ToString gives its usual text form.
    /// </summary>
    public class IPAddressPortable
    {
        private readonly IPAddress iAddress;

        /// <summary>
        /// Throws FormatException when aAddress is not an IP address.
        /// </summary>
        public IPAddressPortable(string aAddress)
        {
            iAddress = IPAddress.Parse(aAddress);
        }

        public override string ToString()
        {
            return iAddress.ToString();
        }
    }
}
