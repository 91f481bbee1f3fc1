/*
 * Integer-valued setting with a watchable map from each allowed integer to a string.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IEnumConfigurationValue : IConfigurationValue<int>
    {
        IWatchable<IReadOnlyDictionary<int, string>> AllowedValues { get; }
    }
}
