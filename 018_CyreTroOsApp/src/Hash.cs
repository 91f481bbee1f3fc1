using System;
using System.Security.Cryptography;
using System.Text;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The MD5 digest of a text's UTF-8 bytes; ToString gives it as 32 lower-case hex digits.
    /// </summary>
    public class Hash
    {
        private readonly byte[] iDigest;

        private Hash(byte[] aDigest)
        {
            iDigest = aDigest;
        }

        public static Hash Create(string aValue)
        {
            return new Hash(MD5.HashData(Encoding.UTF8.GetBytes(aValue)));
        }

        public override string ToString()
        {
            return Convert.ToHexString(iDigest).ToLowerInvariant();
        }
    }
}
