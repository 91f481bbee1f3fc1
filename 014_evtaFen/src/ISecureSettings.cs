/*
 * Extends the settings contract with string values kept in encrypted form.
 */
namespace evtaFen
{
    public interface ISecureSettings : ISettings
    {
        string GetValueOrDefaultDecrypted(string key, string defaultValue);
        void AddOrUpdateValueEncrypted(string key, string value);
    }
}
