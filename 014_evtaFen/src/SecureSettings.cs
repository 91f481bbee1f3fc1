/*
 * Wraps another settings store and passes plain reads and writes straight through. It adds string
 * values that are encrypted with the key pair's public key and stored as Base64, then decoded and
 * decrypted with its private key on read.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evtaFen
{
    public class SecureSettings : ISettings, ISecureSettings
    {
        private readonly ISettings settings;
        /// <summary>
        /// Result blocks each encrypted read or write until the key pair task has completed.
        /// </summary>
        private readonly Task<IKeyPair> keyPairTask;

        public SecureSettings(ISettings settings, Task<IKeyPair> keyPairTask)
        {
            this.settings = settings;
            this.keyPairTask = keyPairTask;
        }

        public T GetValueOrDefault<T>(string key, T defaultValue) => settings.GetValueOrDefault<T>(key, defaultValue);
        public void AddOrUpdateValue<T>(string key, T value) => settings.AddOrUpdateValue<T>(key, value);
        public void Flush() => settings.Flush();
        public string ToJson => settings.ToJson;

        public string GetValueOrDefaultDecrypted(string key, string defaultValue)
        {
            string val = GetValueOrDefault<string>(key, defaultValue);

            // A value equal to the default, including a missing key, comes back as the default
            // without being decoded or decrypted.
            return (val == defaultValue)
                ? defaultValue
                : EncryptionHelpers.RsaDecryptBytes(keyPairTask.Result.PrivateKey, Convert.FromBase64String(val));
        }

        public void AddOrUpdateValueEncrypted(string key, string value)
        {
            string encryptedString = Convert.ToBase64String(EncryptionHelpers.RsaEncryptString(keyPairTask.Result.PublicKey, value));
            AddOrUpdateValue<string>(key, encryptedString);
        }
    }
}
