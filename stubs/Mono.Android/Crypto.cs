// Stand-in for the keystore and crypto classes 007's AndroidEncryptionProvider uses (Java.Security,
// Javax.Crypto, Android.Security(.Keystore), X500Principal), working over .NET's crypto. The
// "AndroidKeyStore" is held in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Android.Content;
using Android.Runtime;
using Java.Security;

namespace Java.Security
{
    public interface IKey : IJavaObject
    {
        string Algorithm { get; }
    }

    public interface IPrivateKey : IKey
    {
    }

    public interface IPublicKey : IKey
    {
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string aMessage) : base(aMessage) { }
    }

    public class InvalidKeyException : GeneralSecurityException
    {
        public InvalidKeyException(string aMessage) : base(aMessage) { }
    }

    public class InvalidAlgorithmParameterException : GeneralSecurityException
    {
        public InvalidAlgorithmParameterException(string aMessage) : base(aMessage) { }
    }

    public class KeyStoreException : GeneralSecurityException
    {
        public KeyStoreException(string aMessage) : base(aMessage) { }
    }

    /// <summary>An RSA key, public or private, over .NET's RSA.</summary>
    internal class RsaKey : Java.Lang.Object, IPrivateKey, IPublicKey
    {
        public RsaKey(RSA aRsa, bool aIsPrivate)
        {
            Rsa = aRsa;
            IsPrivate = aIsPrivate;
        }

        public RSA Rsa { get; }
        public bool IsPrivate { get; }
        public string Algorithm => "RSA";
    }

    public class KeyPair : Java.Lang.Object
    {
        public KeyPair(IPublicKey aPublic, IPrivateKey aPrivate)
        {
            Public = aPublic;
            Private = aPrivate;
        }

        public IPublicKey Public { get; }
        public IPrivateKey Private { get; }
    }

    public class SecureRandom : Java.Lang.Object
    {
        public void NextBytes(byte[] aBytes) => RandomNumberGenerator.Fill(aBytes);
    }

    /// <summary>The key store: keys and certificates by alias, shared by every instance of the process.</summary>
    public class KeyStore : Java.Lang.Object
    {
        private static readonly Dictionary<string, object> iEntries = new Dictionary<string, object>();

        private KeyStore()
        {
        }

        public static KeyStore GetInstance(string aType)
        {
            if (aType != "AndroidKeyStore")
            {
                throw new KeyStoreException(aType + " not found");
            }
            return new KeyStore();
        }

        /// <summary>
        /// The parameter is ignored and the store works without this call. Java's KeyStore throws
        /// KeyStoreException if the store is used before Load.
        /// </summary>
        public void Load(Java.Security.KeyStore.ILoadStoreParameter aParameter)
        {
        }

        public IKey GetKey(string aAlias, char[] aPassword)
        {
            lock (iEntries)
            {
                return iEntries.TryGetValue(aAlias, out var entry) ? entry as IKey ?? ((KeyPair)entry).Private : null;
            }
        }

        public Java.Security.Cert.Certificate GetCertificate(string aAlias)
        {
            lock (iEntries)
            {
                return iEntries.TryGetValue(aAlias, out var entry) && entry is KeyPair pair ? new Java.Security.Cert.Certificate(pair.Public) : null;
            }
        }

        internal static void Put(string aAlias, object aEntry)
        {
            lock (iEntries)
            {
                iEntries[aAlias] = aEntry;
            }
        }

        public interface ILoadStoreParameter : IJavaObject
        {
        }
    }

    /// <summary>Makes RSA key pairs; with the "AndroidKeyStore" provider the pair is stored under the spec's alias.</summary>
    public class KeyPairGenerator : Java.Lang.Object
    {
        private Android.Security.KeyPairGeneratorSpec iSpec;

        /// <summary>
        /// The algorithm and provider are not checked, and GenerateKeyPair always makes RSA. Java
        /// throws for an algorithm or provider it does not know.
        /// </summary>
        public static KeyPairGenerator GetInstance(string aAlgorithm, string aProvider) => new KeyPairGenerator();

        public void Initialize(Java.Security.Spec.IAlgorithmParameterSpec aSpec) => iSpec = aSpec as Android.Security.KeyPairGeneratorSpec;

        public KeyPair GenerateKeyPair()
        {
            var rsa = RSA.Create(2048);
            // Both keys wrap the same RSA object, which holds the private part. As a result, a
            // Cipher set up with the public key can also decrypt, which Java refuses.
            var pair = new KeyPair(new RsaKey(rsa, false), new RsaKey(rsa, true));
            if (iSpec != null)
            {
                KeyStore.Put(iSpec.Alias, pair);
            }
            return pair;
        }
    }
}

namespace Java.Security.Cert
{
    public class Certificate : Java.Lang.Object
    {
        public Certificate(IPublicKey aPublicKey)
        {
            PublicKey = aPublicKey;
        }

        public IPublicKey PublicKey { get; }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec : IJavaObject
    {
    }
}

namespace Javax.Security.Auth.X500
{
    public class X500Principal : Java.Lang.Object
    {
        public X500Principal(string aName)
        {
            Name = aName;
        }

        public string Name { get; }
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : IKey
    {
    }

    internal class SecretKey : Java.Lang.Object, ISecretKey
    {
        public SecretKey(byte[] aBytes, string aAlgorithm)
        {
            Bytes = aBytes;
            Algorithm = aAlgorithm;
        }

        public byte[] Bytes { get; }
        public string Algorithm { get; }
    }

    public class IllegalBlockSizeException : GeneralSecurityException
    {
        public IllegalBlockSizeException(string aMessage) : base(aMessage) { }
    }

    public class BadPaddingException : GeneralSecurityException
    {
        public BadPaddingException(string aMessage) : base(aMessage) { }
    }

    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2,
        WrapMode = 3,
        UnwrapMode = 4,
    }

    public enum KeyType
    {
        PublicKey = 1,
        PrivateKey = 2,
        SecretKey = 3,
    }

    /// <summary>Makes AES keys; with the "AndroidKeyStore" provider the key is stored under the spec's alias.</summary>
    public class KeyGenerator : Java.Lang.Object
    {
        private readonly string iAlgorithm;
        private Android.Security.Keystore.KeyGenParameterSpec iSpec;

        private KeyGenerator(string aAlgorithm)
        {
            iAlgorithm = aAlgorithm;
        }

        public static KeyGenerator GetInstance(string aAlgorithm) => new KeyGenerator(aAlgorithm);
        public static KeyGenerator GetInstance(string aAlgorithm, string aProvider) => new KeyGenerator(aAlgorithm);

        public void Init(Java.Security.Spec.IAlgorithmParameterSpec aSpec) => iSpec = aSpec as Android.Security.Keystore.KeyGenParameterSpec;

        public ISecretKey GenerateKey()
        {
            var key = new SecretKey(RandomNumberGenerator.GetBytes(32), iAlgorithm);
            if (iSpec != null)
            {
                KeyStore.Put(iSpec.KeystoreAlias, key);
            }
            return key;
        }
    }

    /// <summary>"AES/GCM/NoPadding" (the tag after the cipher text, as Java writes it) and "RSA/ECB/PKCS1Padding" (also to wrap keys).</summary>
    public class Cipher : Java.Lang.Object
    {
        private readonly string iTransformation;
        private CipherMode iMode;
        private IKey iKey;
        private byte[] iIv;
        private int iTagBytes = 16;

        private Cipher(string aTransformation)
        {
            iTransformation = aTransformation;
        }

        public static Cipher GetInstance(string aTransformation)
        {
            if (aTransformation != "AES/GCM/NoPadding" && aTransformation != "RSA/ECB/PKCS1Padding")
            {
                throw new Java.Security.GeneralSecurityException("No such transformation " + aTransformation);
            }
            return new Cipher(aTransformation);
        }

        public void Init(CipherMode aMode, IKey aKey) => Init(aMode, aKey, null);

        public void Init(CipherMode aMode, IKey aKey, Java.Security.Spec.IAlgorithmParameterSpec aSpec)
        {
            if (iTransformation.StartsWith("AES") != aKey is SecretKey)
            {
                throw new InvalidKeyException("Wrong key for " + iTransformation);
            }
            iMode = aMode;
            iKey = aKey;
            // With no spec, iIv keeps its earlier value, which is null on a new cipher. Java picks
            // a random IV for GCM encryption when no parameters are given.
            switch (aSpec)
            {
                case Javax.Crypto.Spec.GCMParameterSpec gcm:
                    iIv = gcm.GetIV();
                    iTagBytes = gcm.TLen / 8;
                    break;
                case Javax.Crypto.Spec.IvParameterSpec iv:
                    iIv = iv.GetIV();
                    break;
            }
        }

        public byte[] DoFinal(byte[] aInput)
        {
            if (iKey is RsaKey rsa)
            {
                try
                {
                    return iMode == CipherMode.EncryptMode || iMode == CipherMode.WrapMode
                        ? rsa.Rsa.Encrypt(aInput, RSAEncryptionPadding.Pkcs1)
                        : rsa.Rsa.Decrypt(aInput, RSAEncryptionPadding.Pkcs1);
                }
                catch (CryptographicException e)
                {
                    throw new BadPaddingException(e.Message);
                }
            }
            using (var aes = new AesGcm(((SecretKey)iKey).Bytes, iTagBytes))
            {
                if (iMode == CipherMode.EncryptMode)
                {
                    var output = new byte[aInput.Length + iTagBytes];
                    aes.Encrypt(iIv, aInput, output.AsSpan(0, aInput.Length), output.AsSpan(aInput.Length));
                    return output;
                }
                if (aInput.Length < iTagBytes)
                {
                    throw new IllegalBlockSizeException("Input too short");
                }
                var plain = new byte[aInput.Length - iTagBytes];
                try
                {
                    aes.Decrypt(iIv, aInput.AsSpan(0, plain.Length), aInput.AsSpan(plain.Length), plain);
                }
                catch (CryptographicException e)
                {
                    throw new Javax.Crypto.AEADBadTagException(e.Message);
                }
                return plain;
            }
        }

        public byte[] DoFinal(byte[] aInput, int aOffset, int aLength) => DoFinal(aInput.AsSpan(aOffset, aLength).ToArray());

        public byte[] Wrap(IKey aKey) => DoFinal(((SecretKey)aKey).Bytes);

        public IKey Unwrap(byte[] aWrappedKey, string aAlgorithm, KeyType aType) => new SecretKey(DoFinal(aWrappedKey), aAlgorithm);
    }

    public class AEADBadTagException : BadPaddingException
    {
        public AEADBadTagException(string aMessage) : base(aMessage) { }
    }
}

namespace Javax.Crypto.Spec
{
    public class GCMParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        private readonly byte[] iIv;

        public GCMParameterSpec(int aTLen, byte[] aIv)
        {
            TLen = aTLen;
            iIv = (byte[])aIv.Clone();
        }

        public int TLen { get; }
        public byte[] GetIV() => (byte[])iIv.Clone();
    }

    public class IvParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        private readonly byte[] iIv;

        public IvParameterSpec(byte[] aIv)
        {
            iIv = (byte[])aIv.Clone();
        }

        public byte[] GetIV() => (byte[])iIv.Clone();
    }
}

namespace Android.Security
{
    /// <summary>The spec of a key pair kept in the key store.</summary>
    public class KeyPairGeneratorSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        public string Alias { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly KeyPairGeneratorSpec iSpec = new KeyPairGeneratorSpec();

            public Builder(Context aContext)
            {
            }

            public Builder SetAlias(string aAlias) { iSpec.Alias = aAlias; return this; }
            /// <summary>
            /// The serial number, subject and dates are dropped, so GetCertificate returns a
            /// certificate that holds only the public key.
            /// </summary>
            public Builder SetSerialNumber(Java.Math.BigInteger aSerialNumber) => this;
            public Builder SetSubject(Javax.Security.Auth.X500.X500Principal aSubject) => this;
            public Builder SetStartDate(Java.Util.Date aDate) => this;
            public Builder SetEndDate(Java.Util.Date aDate) => this;
            public KeyPairGeneratorSpec Build() => iSpec;
        }
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2,
    }

    /// <summary>The spec of a secret key kept in the key store.</summary>
    public class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        public string KeystoreAlias { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly KeyGenParameterSpec iSpec = new KeyGenParameterSpec();

            public Builder(string aAlias, KeyStorePurpose aPurposes)
            {
                iSpec.KeystoreAlias = aAlias;
            }

            /// <summary>
            /// The purposes, block modes, paddings and randomized-encryption flag are all ignored.
            /// The Android keystore rejects any use outside the declared purposes and modes.
            /// Because randomized encryption is required by default, it also rejects an IV supplied
            /// by the caller for encryption.
            /// </summary>
            public Builder SetBlockModes(params string[] aModes) => this;
            public Builder SetEncryptionPaddings(params string[] aPaddings) => this;
            public Builder SetRandomizedEncryptionRequired(bool aRequired) => this;
            public KeyGenParameterSpec Build() => iSpec;
        }
    }
}
