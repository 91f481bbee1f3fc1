using System;
using System.Security.Cryptography;
using System.Text;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The encryption used to hand secrets to a device: the device's RSA public key protects a
    /// fresh AES key and IV, which protect the secret itself. Keys are PEM text, or the XML form
    /// of .NET's RSA key export.
    /// </summary>
    public static class EncryptionHelpers
    {
        private const string kRandomChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// A string of aLength letters and digits drawn from aRandom.
        /// </summary>
        public static string GenerateRandomString(int aLength, Random aRandom)
        {
            var chars = new char[aLength];
            for (int i = 0; i < aLength; i++)
            {
                chars[i] = kRandomChars[aRandom.Next(kRandomChars.Length)];
            }
            return new string(chars);
        }

        /// <summary>
        /// The UTF-8 bytes of the text, encrypted with RSA (OAEP with SHA-1) under the public
        /// key.
        /// </summary>
        public static byte[] RsaEncryptString(string aPublicKey, string aClearText)
        {
            using (RSA rsa = ImportKey(aPublicKey))
            {
                return rsa.Encrypt(Encoding.UTF8.GetBytes(aClearText), RSAEncryptionPadding.OaepSHA1);
            }
        }

        /// <summary>
        /// The reverse of RsaEncryptString under the matching private key.
        /// </summary>
        public static string RsaDecryptBytes(string aPrivateKey, byte[] aEncrypted)
        {
            using (RSA rsa = ImportKey(aPrivateKey))
            {
                return Encoding.UTF8.GetString(rsa.Decrypt(aEncrypted, RSAEncryptionPadding.OaepSHA1));
            }
        }

        /// <summary>
        /// The UTF-8 bytes of the text, encrypted with AES in CBC mode; the key and IV are the
        /// ASCII bytes of 16-character strings. The last block is padded with zero bytes, which is
        /// why PrefixContentLength tells the receiver where the text ends.
        /// </summary>
        public static byte[] AesEncryptString(string aKey, string aIv, string aClearText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.ASCII.GetBytes(aKey);
                aes.IV = Encoding.ASCII.GetBytes(aIv);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.Zeros;
                return aes.EncryptCbc(Encoding.UTF8.GetBytes(aClearText), aes.IV, PaddingMode.Zeros);
            }
        }

        /// <summary>
        /// The text preceded by its UTF-8 length in bytes as eight hex digits: "abc" gives
        /// "00000003abc".
        /// </summary>
        public static string PrefixContentLength(string aClearText)
        {
            return Encoding.UTF8.GetByteCount(aClearText).ToString("X8") + aClearText;
        }

        private static RSA ImportKey(string aKey)
        {
            RSA rsa = RSA.Create();
            try
            {
                if (aKey.TrimStart().StartsWith("<"))
                {
                    rsa.FromXmlString(aKey);
                }
                else
                {
                    rsa.ImportFromPem(aKey);
                }
                return rsa;
            }
            catch
            {
                rsa.Dispose();
                throw;
            }
        }
    }
}
