using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;
using Newtonsoft.Json;

namespace lorbeTor.Topology.Configuration
{
  /// <summary>
  /// Configuration service backed by the device's ConfigApp proxy. Every call is an action on the
  /// device, so the keys are read afresh each time; a failed action faults the task.
  /// </summary>
  public class ServiceConfigAppNetwork : ServiceConfigApp
  {
    private readonly ICpProxyAvCyretroOrgConfigApp1 service;

    public ServiceConfigAppNetwork(IInjectorDevice device, ICpProxyAvCyretroOrgConfigApp1 service, ILog log) : base(device, log)
    {
      this.service = service;
    }

    /// <summary>
    /// Reads the keys as the device reports them: a JSON array of key objects.
    /// </summary>
    internal static IEnumerable<IConfigurationKeyValue> ParseKeys(string json)
      => JsonConvert.DeserializeObject<List<ConfigurationKeyValue>>(json, new ConfigurationKeyValueJsonConverter());

    public override Task<IEnumerable<IConfigurationKeyValue>> GetKeys() => Task.Run(() =>
    {
      service.SyncGetKeys(out string keys);
      return ParseKeys(keys);
    });

    public override Task<string> GetValue(string key) => Task.Run(() =>
    {
      service.SyncGetValue(key, out string value);
      return value;
    });

    public override async Task<(bool, string)> TryGetValue(string key)
      => await HasKey(key) ? (true, await GetValue(key)) : (false, null);

    public override async Task<bool> HasKey(string key) => (await GetKeys()).Any(k => k.Key == key);

    public override Task SetValue(string key, string newValue) => Task.Run(() => service.SyncSetValue(key, newValue));

    public override Task ResetAll() => Task.Run(() => service.SyncResetAll());

    public override void Dispose()
    {
      base.Dispose();
      service.Dispose();
    }
  }
}
