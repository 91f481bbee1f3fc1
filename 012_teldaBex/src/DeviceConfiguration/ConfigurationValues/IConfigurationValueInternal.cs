/*
 * Internal write side of a setting: commit a new value, re-read the current one, and swap the
 * config proxy.
 */
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    internal interface IConfigurationValueInternal<T> : IConfigurationValue<T>
    {
        Task<bool> CommitChange(T newValue);

        Task<bool> RefreshCurrentValue();

        void UpdateProxy(IProxyConfigApp newProxy);
    }
}
