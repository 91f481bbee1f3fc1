/*
 * Wraps the on/off setting of one streaming service around an EnumConfigurationValue given by the
 * caller; this object then owns and disposes it. SetEnabled writes 1 for true and 0 for false, and
 * UpdateProxy forwards the proxy unchanged.
 */
using CyreTro.Os.App;
using System;
using System.Threading.Tasks;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    internal class StreamingServiceConfigurationValue : IStreamingServiceConfigurationValue
    {
        private readonly EnumConfigurationValue visibiltyValue;

        public StreamingServiceConfigurationValue(string serviceId, EnumConfigurationValue visibility)
        {
            ServiceId = serviceId;
            visibiltyValue = visibility;
        }

        public string ServiceId { get; }

        public IEnumConfigurationValue Visibility => visibiltyValue;

        public void UpdateProxy(IProxyConfigApp proxyConfigApp) => visibiltyValue.UpdateProxy(proxyConfigApp);

        public Task<bool> SetEnabled(bool isEnabled)
        {
            var value = isEnabled ? 1 : 0;
            // The task faults if the value already matches the cached one or is not in the allowed
            // values.
            return visibiltyValue.CommitChange(value);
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
                visibiltyValue.Dispose();
            }
        }
        #endregion
    }
}
