using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's ConfigApp service: the configuration keys it holds, with their
    /// metadata, and their values as text.
    /// </summary>
    public interface IProxyConfigApp : IProxy
    {
        Task<IEnumerable<IConfigurationKeyValue>> GetKeys();
        Task<string> GetValue(string key);
        /// <summary>
        /// Whether the device holds the key, and its value when it does.
        /// </summary>
        Task<(bool, string)> TryGetValue(string key);
        Task SetValue(string key, string newValue);
    }
}
