/*
 * Abstract base for a service that lists configuration keys and reads, writes and resets their
 * string values. OnCreate hands each device a ProxyConfigApp that wraps this service. Subclasses
 * supply every key operation as a Task.
 */
using CyreTro.Os;
using CyreTro.Os.App;
using System.Collections.Generic;
using System.Threading.Tasks;
using meldaTo;

namespace lorbeTor.Topology.Configuration
{
  public abstract class ServiceConfigApp : Service
  {
    public ServiceConfigApp(IInjectorDevice device, ILog log) : base(device, log)
    {
    }

    public override IProxy OnCreate(IDevice device) => new ProxyConfigApp(this, device);

    public abstract Task<IEnumerable<IConfigurationKeyValue>> GetKeys();
    public abstract Task<string> GetValue(string key);
    public abstract Task<(bool, string)> TryGetValue(string key);
    public abstract Task<bool> HasKey(string key);
    public abstract Task SetValue(string key, string newValue);
    public abstract Task ResetAll();
  }
}
