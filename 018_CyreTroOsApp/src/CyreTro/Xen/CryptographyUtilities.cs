using System;
using System.Security.Cryptography;
using System.Text;

namespace CyreTro.Xen
{
    /// <summary>
    /// Hashes are SHA-256 of the UTF-8 text, in lower-case hex.
    /// </summary>
    public class CryptographyUtilities : ICryptographyUtilities
    {
        public string CalculateHash(string aText)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(aText))).ToLowerInvariant();
        }
    }
}
