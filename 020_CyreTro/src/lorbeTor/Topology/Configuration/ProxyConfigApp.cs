/*
 * Gives one device read and write access to configuration keys by passing each call straight to
 * the ServiceConfigApp held by the Proxy base, returning the service's task unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os;
using CyreTro.Os.App;

namespace lorbeTor.Topology.Configuration
{
  /// <summary>
  /// Every member forwards to the shared ServiceConfigApp.
  /// </summary>
  public class ProxyConfigApp : Proxy<ServiceConfigApp>, IProxyConfigApp
  {
    /// <summary>
    /// Both arguments go to the base class, which holds the service field the members below call
    /// through.
    /// </summary>
    public ProxyConfigApp(ServiceConfigApp service, IDevice device) : base(service, device)
    {
    }

    public Task<IEnumerable<IConfigurationKeyValue>> GetKeys() => service.GetKeys();

    public Task<string> GetValue(string key) => service.GetValue(key);

    public Task<(bool, string)> TryGetValue(string key) => service.TryGetValue(key);

    public Task SetValue(string key, string newValue) => service.SetValue(key, newValue);
  }
}
