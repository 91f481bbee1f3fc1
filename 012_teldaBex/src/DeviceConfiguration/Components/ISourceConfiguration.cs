/*
 * Public contract for per-source settings: a watchable unordered set of source values, plus
 * asynchronous renaming and visibility changes addressed by source system name.
 */
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.Components
{
    public interface ISourceConfiguration
    {
        IWatchableUnordered<ISourceConfigurationValue> Sources { get; }

        Task<bool> SetSourceName(string sourceSystemName, string newSourceName);

        Task<bool> SetSourceVisibility(string sourceSystemName, bool isSourceVisible);
    }
}
