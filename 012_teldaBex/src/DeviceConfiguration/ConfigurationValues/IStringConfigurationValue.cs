/*
 * String-valued setting whose allowed length bounds are also watchable.
 */
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IStringConfigurationValue : IConfigurationValue<string>
    {
        IWatchable<IStringBounds> LengthBounds { get; }
    }
}
