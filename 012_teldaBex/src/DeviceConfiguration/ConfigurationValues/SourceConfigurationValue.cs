/*
 * Groups the two settings for one source, its display name and its visibility, under service keys
 * derived from the source's system name. Both values share the proxy passed to UpdateProxy and are
 * disposed together. SetVisibility maps the boolean onto the enum value 1 or 0.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    internal class SourceConfigurationValue : ISourceConfigurationValue
    {
        public SourceConfigurationValue(string sourceType, string sourceSystemName, IWatchableThread thread, meldaTo.ILog log)
        {
            SourceType = sourceType;
            SourceSystemName = sourceSystemName;

            string sanitisedSystemName = SanitiseSourceSystemName(SourceSystemName);

            // Keys are prefix, then sanitised name, then suffix. Example: system name "HDMI (1)"
            // sanitises to "HDMI1", giving "SourceHDMI1Name" and "SourceHDMI1Visible". Names that
            // differ only in removed characters, such as "A_B" and "AB", map to the same keys.
            string nameSettingKey = kSourcePrefix + sanitisedSystemName + kNameKey;
            string visibilityKey = kSourcePrefix + sanitisedSystemName + kVisibilityKey;

            nameConfigurationValue = new StringConfigurationValue(nameSettingKey, thread, log);
            visibilityConfigurationValue = new EnumConfigurationValue(visibilityKey, thread, log);
        }

        public string SourceType { get; private set; }

        public string SourceSystemName { get; private set; }

        public IStringConfigurationValue Name
        {
            get => nameConfigurationValue;
        }

        public IEnumConfigurationValue Visibility
        {
            get => visibilityConfigurationValue;
        }

        public void UpdateProxy(IProxyConfigApp newProxy)
        {
            nameConfigurationValue.UpdateProxy(newProxy);
            visibilityConfigurationValue.UpdateProxy(newProxy);
        }

        public Task<bool> SetName(string newSourceName)
        {
            return nameConfigurationValue.CommitChange(newSourceName);
        }

        public Task<bool> SetVisibility(bool newVisibility)
        {
            // 1 or 0 must be among the allowed values loaded from metadata, or the commit faults
            // with InvalidValueException.
            var value = newVisibility ? 1 : 0;
            return visibilityConfigurationValue.CommitChange(value);
        }

        /// <summary>
        /// Drops spaces, parentheses and underscores and keeps every other character unchanged,
        /// including case and other punctuation.
        /// </summary>
        private string SanitiseSourceSystemName(string systemName)
        {
            var builder = new StringBuilder();
            foreach (char c in systemName)
            {
                switch (c)
                {
                    case ' ':
                    case '(':
                    case ')':
                    case '_':
                        continue;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                nameConfigurationValue.Dispose();
                visibilityConfigurationValue.Dispose();
            }
        }
        #endregion IDisposable;

        const string kSourcePrefix = "Source";
        const string kNameKey = "Name";
        const string kVisibilityKey = "Visible";

        private readonly StringConfigurationValue nameConfigurationValue;
        private readonly EnumConfigurationValue visibilityConfigurationValue;
    }
}
