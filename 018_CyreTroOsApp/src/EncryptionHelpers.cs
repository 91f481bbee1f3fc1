using System.Security.Cryptography;
using System.Text;

namespace CyreTro.Os.App
{
    /// <summary>
    /// RSA over UTF-8 text. Keys are PEM text; the padding is OAEP with SHA-1.
    /// </summary>
    public static class EncryptionHelpers
    {
        public static byte[] RsaEncryptString(string aPublicKey, string aClearText)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(aPublicKey);
                return rsa.Encrypt(Encoding.UTF8.GetBytes(aClearText), RSAEncryptionPadding.OaepSHA1);
            }
        }

        public static string RsaDecryptBytes(string aPrivateKey, byte[] aEncrypted)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(aPrivateKey);
                return Encoding.UTF8.GetString(rsa.Decrypt(aEncrypted, RSAEncryptionPadding.OaepSHA1));
            }
        }
    }
}
