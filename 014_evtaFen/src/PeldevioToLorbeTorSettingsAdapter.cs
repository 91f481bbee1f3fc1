/*
 * Exposes an evtaFen settings store through the CyreTro string indexer and setter interfaces,
 * forwarding every read and write to the wrapped instance.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace evtaFen
{
    public class PeldevioToLorbeTorSettingsAdapter : CyreTro.Os.App.ISettings, IWriteableSettings
    {
        private evtaFen.ISettings settings; 

        public PeldevioToLorbeTorSettingsAdapter(evtaFen.ISettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// A missing key yields an empty string.
        /// </summary>
        public string this[string key] => settings.GetValueOrDefault<string>(key, string.Empty);

        public void Set(string key, string value)
        {
            settings.AddOrUpdateValue<string>(key, value);
        }
    }
}
