/*
 * Passes plain settings calls straight to an ISettings store. The Encrypted/Decrypted pair saves
 * string values as Base64 ciphertext from AndroidEncryptionProvider, under the same keys as plain
 * values.
 */
using evtaFen;

namespace KazooAndroid
{
    class AndroidSecureSettings : ISecureSettings
    {
        readonly ISettings settings;
        readonly AndroidEncryptionProvider encryptionProvider;

        public AndroidSecureSettings(ISettings settings, AndroidEncryptionProvider encryptionProvider)
        {
            this.settings = settings;
            this.encryptionProvider = encryptionProvider;
        }

        public void AddOrUpdateValue<T>(string key, T value)
        {
            settings.AddOrUpdateValue(key, value);
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            return settings.GetValueOrDefault(key, defaultValue);
        }

        public void Flush()
        {
            settings.Flush();
        }

        public string ToJson
        {
            get { return settings.ToJson; }
        }

        public void AddOrUpdateValueEncrypted(string key, string value)
        {
            // A null or empty value is saved as an empty string without being encrypted.
            var encryptedValue = encryptionProvider.Encrypt(value);
            this.AddOrUpdateValue(key, encryptedValue);
        }

        public string GetValueOrDefaultDecrypted(string key, string defaultValue)
        {
            var encryptedValue = this.GetValueOrDefault<string>(key, defaultValue);
            // If the stored value equals defaultValue, including when the key is missing, it is
            // returned as it is and not decrypted. A stored empty string decrypts to an empty
            // string.
            if (encryptedValue == defaultValue)
            {
                return defaultValue;
            }
            return encryptionProvider.Decrypt(encryptedValue);
        }
    }
}
