using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;

namespace lorbeTor.Topology.Configuration
{
  /// <summary>
  /// In-memory configuration service. It holds a value for each of its keys, on the network
  /// thread; a key starts at its numeric default, or empty.
  /// </summary>
  public sealed class ServiceConfigAppMock : ServiceConfigApp
  {
    private readonly IEnumerable<IConfigurationKeyValue> keys;
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    /// <summary>
    /// The keys are JSON as a device reports them.
    /// </summary>
    public ServiceConfigAppMock(IInjectorDevice device, string keys, ILog log) : base(device, log)
    {
      this.keys = ServiceConfigAppNetwork.ParseKeys(keys);
      Reset();
    }

    private void Reset()
    {
      foreach (var key in keys)
      {
        values[key.Key] = key.Type == EConfigurationValueType.NumericValue ? key.NumericValueMetadata.DefaultValue.ToString() : string.Empty;
      }
    }

    private async Task<T> Read<T>(Func<T> read)
    {
      T result = default(T);
      await Start(() => result = read());
      return result;
    }

    public override Task<IEnumerable<IConfigurationKeyValue>> GetKeys() => Task.FromResult(keys);

    /// <summary>
    /// An unknown key faults the task with KeyNotFoundException, as a device refuses it.
    /// </summary>
    public override Task<string> GetValue(string key) => Read(() => values[key]);

    public override Task<(bool, string)> TryGetValue(string key)
      => Read(() => values.TryGetValue(key, out string value) ? (true, value) : (false, null));

    public override Task<bool> HasKey(string key) => Read(() => values.ContainsKey(key));

    public override Task SetValue(string key, string newValue) => Start(() =>
    {
      if (!values.ContainsKey(key))
      {
        throw new KeyNotFoundException(key);
      }
      values[key] = newValue;
    });

    public override Task ResetAll() => Start(Reset);

    /// <summary>
    /// Words: set &lt;key&gt; &lt;value&gt;, the value being the rest of the words joined by single
    /// spaces; reset, every key back to its start. An unknown key faults the set's task; an
    /// unknown word throws NotSupportedException.
    /// </summary>
    public override void Execute(IEnumerable<string> command)
    {
      string[] words = command.ToArray();
      switch (words[0].ToLowerInvariant())
      {
        case "set":
          SetValue(words[1], string.Join(" ", words.Skip(2)));
          break;
        case "reset":
          ResetAll();
          break;
        default:
          throw new NotSupportedException();
      }
    }
  }
}
