/*
 * Encrypts and decrypts strings with AES in GCM mode and returns Base64 text, using a key obtained
 * through the Android keystore. Encrypt and Decrypt deal with empty input and Base64.
 * EncryptInternal and DecryptInternal do the cipher work, and each of them asks GetKey for the key
 * on every call. On API 23 and later the AES key is created and kept inside AndroidKeyStore under
 * one alias. On earlier versions a software AES key is generated once, wrapped with an RSA key
 * pair held in the keystore, and saved Base64-encoded in the injected settings, so those settings
 * must persist for older ciphertexts to stay readable.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Security;
using Android.Security.Keystore;
using Android.Runtime;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Java.Security;
using Java.Security.Spec;
using Java.Util;
using Javax.Security.Auth.X500;
using evtaFen;

namespace KazooAndroid
{
    class AndroidEncryptionProvider
    {
        /// <summary>
        /// Settings key under which the RSA-wrapped AES key is stored, used only below API 23.
        /// </summary>
        const string kMasterKey = "Kazoo.MasterKey";
        /// <summary>
        /// Keystore alias of the AES key, used from API 23 on.
        /// </summary>
        const string kEncryptionStoreKey = "Kazoo.Key";
        
        const string kAndroidKeyStore = "AndroidKeyStore";
        const string kAESAlgorithm = "AES";
        /// <summary>
        /// Every ciphertext begins with an IV of this many bytes, and decryption reads the IV back
        /// from those leading bytes.
        /// </summary>
        const int kInitializationVectorLen = 12; // bytes
        const string kCipherTransformationSymmetric = "AES/GCM/NoPadding";
        const string kCipherTransformationAsymmetric = "RSA/ECB/PKCS1Padding";

        readonly Context context;
        readonly ISettings settings;
        /// <summary>
        /// Loaded once in the constructor. Load(null) must run before the keystore can answer
        /// GetKey or GetCertificate.
        /// </summary>
        KeyStore keyStore;

        public AndroidEncryptionProvider(Context context, ISettings settings)
        {
            this.context = context;
            this.settings = settings;
            keyStore = KeyStore.GetInstance(kAndroidKeyStore);
            keyStore.Load(null);
        }

        public String Encrypt(String value)
        {
            // Null and empty input both give an empty string, and no key is touched.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Example: "hi" is 2 UTF-8 bytes, which GCM turns into 2 + 16 tag bytes; adding the
            // 12-byte IV gives 30 bytes, which become 40 Base64 characters.
            return Convert.ToBase64String(EncryptInternal(value));
        }

        public string Decrypt(string encryptedValue)
        {
            // Empty ciphertext decrypts to an empty string. Text that is not valid Base64 makes
            // FromBase64String throw a FormatException.
            if (string.IsNullOrEmpty(encryptedValue))
            {
                return string.Empty;
            }

            byte[] encryptedcontent = Convert.FromBase64String(encryptedValue);
            return DecryptInternal(encryptedcontent);
        }

        /// <summary>
        /// Runs on every encrypt and decrypt. Below API 23 this means each call unwraps the stored
        /// key again.
        /// </summary>
        ISecretKey GetKey()
        {
            // You need to use asymmetric cipher to encrypt the symmetric secret key before API level 23
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                return GetSymmetricKey();
            }
            else
            {
                var asymmetricKeyPair = GetAsymmetricKeyPair();
                // A null or empty stored value means no key has been wrapped yet, so a new key is
                // generated.
                var wrappedKeyStr = settings.GetValueOrDefault<string>(kMasterKey, null);
                ISecretKey symmetricKey;
                byte[] wrappedKey;
                if (!string.IsNullOrEmpty(wrappedKeyStr))
                {
                    try
                    {
                        var data = Convert.FromBase64String(wrappedKeyStr);
                        // JavaCast is needed because Unwrap returns a general IKey from Java.
                        return UnwrapKey(data, asymmetricKeyPair.Private).JavaCast<ISecretKey>();
                    }
                    catch (InvalidKeyException)
                    {
                        // wrongly encrypted, keep going
                    }
                    catch (IllegalBlockSizeException)
                    {
                        // wrongly encrypted, keep going
                    }
                    catch (BadPaddingException)
                    {
                        // wrongly encrypted, keep going
                    }
                    // If the stored key cannot be unwrapped, the entry is cleared and a new key
                    // replaces it. Values encrypted under the earlier key then cannot be decrypted
                    // by this provider.
                    settings.AddOrUpdateValue<string>(kMasterKey, null); // reset encrypted key
                }

                // A software AES key; it leaves this method only in wrapped form through settings.
                symmetricKey = KeyGenerator.GetInstance(kAESAlgorithm).GenerateKey();
                wrappedKey = WrapKey(symmetricKey, asymmetricKeyPair.Public);
                // Saved so that later calls unwrap this same key rather than generating a new one.
                settings.AddOrUpdateValue<string>(kMasterKey, Convert.ToBase64String(wrappedKey));
                return symmetricKey;
            }
        }

        ISecretKey GetSymmetricKey()
        {
            // Returns the existing key when the alias is present. Otherwise a new key is
            // generated, and generating it under AndroidKeyStore also stores it under that alias.
            var key = keyStore.GetKey(kEncryptionStoreKey, null);
            if (key != null)
            {
                return key.JavaCast<ISecretKey>();
            }
            
            var generator = KeyGenerator.GetInstance(kAESAlgorithm, kAndroidKeyStore);
            // The key is limited to GCM with no padding, matching kCipherTransformationSymmetric.
            // Turning off randomized encryption lets EncryptInternal supply its own random IV.
            var parameterSpecBuilder = new KeyGenParameterSpec.Builder(kEncryptionStoreKey, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes("GCM")
                .SetEncryptionPaddings("NoPadding")
                .SetRandomizedEncryptionRequired(false);

            generator.Init(parameterSpecBuilder.Build());
            return generator.GenerateKey();
        }

        KeyPair GetAsymmetricKeyPair()
        {
            var alias = "Kazoo.asymmetric";
            // A key pair is reused only when both the private key and the certificate holding the
            // public key are found.
            var privateKey = keyStore.GetKey(alias, null)?.JavaCast<IPrivateKey>();
            var publicKey = keyStore.GetCertificate(alias)?.PublicKey;

            if (privateKey != null && publicKey != null)
            {
                return new KeyPair(publicKey, privateKey);
            }

            KeyPairGenerator generator = KeyPairGenerator.GetInstance("RSA", kAndroidKeyStore);
            DateTime start = DateTime.UtcNow;
            DateTime end = start.AddYears(20);
            var startDate = new Date();
            var endDate = new Date(end.Year, end.Month, end.Day);

            KeyPairGeneratorSpec.Builder builder = new KeyPairGeneratorSpec.Builder(context);
            // The keystore creates a self-signed certificate for the pair, with serial number one
            // and a subject made from the alias.
            builder.SetAlias(alias)
            .SetSerialNumber(Java.Math.BigInteger.One)
            .SetSubject(new X500Principal("CN=" + alias + " CA Certificate"))
            .SetStartDate(startDate)
            .SetEndDate(endDate);
            generator.Initialize(builder.Build());

            return generator.GenerateKeyPair();
        }

        byte[] WrapKey(IKey keyToWrap, IKey withKey)
        {
            // Wrapping the AES key uses RSA with PKCS#1 padding and the keystore's public key.
            var cipher = Cipher.GetInstance(kCipherTransformationAsymmetric);
            cipher.Init(CipherMode.WrapMode, withKey);
            return cipher.Wrap(keyToWrap);
        }

        IKey UnwrapKey(byte[] wrappedData, IKey withKey)
        {
            var cipher = Cipher.GetInstance(kCipherTransformationAsymmetric);
            cipher.Init(CipherMode.UnwrapMode, withKey);
            // The unwrapped bytes are rebuilt as an AES secret key.
            return cipher.Unwrap(wrappedData, kAESAlgorithm, KeyType.SecretKey);
        }

        internal byte[] EncryptInternal(String data)
        {
            var key = GetKey();
            // A fresh random 12-byte IV is made for every call, and it is carried inside the
            // output.
            var iv = new byte[kInitializationVectorLen];
            var random = new SecureRandom();
            random.NextBytes(iv);

            Cipher cipher;
            try
            {
                cipher = Cipher.GetInstance(kCipherTransformationSymmetric);
                // Uses a 128-bit authentication tag. If the provider rejects the GCM spec, the
                // catch sets up the same transformation with a plain IvParameterSpec.
                cipher.Init(CipherMode.EncryptMode, key, new GCMParameterSpec(128, iv));
            }
            catch (InvalidAlgorithmParameterException)
            {
                cipher = Cipher.GetInstance(kCipherTransformationSymmetric);
                cipher.Init(CipherMode.EncryptMode, key, new IvParameterSpec(iv));
            }

            var dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
            var encryptedContent = cipher.DoFinal(dataBytes);
            var combined = new byte[iv.Length + encryptedContent.Length];
            // Output layout: IV bytes first, then the ciphertext with its tag. DecryptInternal
            // relies on this order.
            System.Buffer.BlockCopy(iv, 0, combined, 0, iv.Length);
            System.Buffer.BlockCopy(encryptedContent, 0, combined, iv.Length, encryptedContent.Length);
            return combined;
        }

        internal String DecryptInternal(byte[] data)
        {
            // Input too short to hold an IV gives null. Decrypt can pass this null on to its
            // caller.
            if (data.Length < kInitializationVectorLen)
            {
                return null;
            }
            var key = GetKey();
            var iv = new byte[kInitializationVectorLen];
            // The IV is taken from the leading bytes that EncryptInternal prepended.
            System.Buffer.BlockCopy(data, 0, iv, 0, kInitializationVectorLen);

            Cipher cipher;
            try
            {
                cipher = Cipher.GetInstance(kCipherTransformationSymmetric);
                // The cipher is set up the same way as in EncryptInternal, including the same
                // fallback, so that both sides agree.
                cipher.Init(CipherMode.DecryptMode, key, new GCMParameterSpec(128, iv));
            }
            catch (InvalidAlgorithmParameterException)
            {
                cipher = Cipher.GetInstance(kCipherTransformationSymmetric);
                cipher.Init(CipherMode.DecryptMode, key, new IvParameterSpec(iv));
            }

            // Only the bytes after the IV are decrypted. In GCM a wrong key or altered data makes
            // DoFinal throw rather than return data.
            var encryptedContent = cipher.DoFinal(data, kInitializationVectorLen, data.Length - kInitializationVectorLen);
            return System.Text.Encoding.UTF8.GetString(encryptedContent);
        }
    }
}
