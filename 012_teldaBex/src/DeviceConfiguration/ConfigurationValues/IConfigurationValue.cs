/*
 * Read side of one keyed device setting: watchable current value and reboot-required flag.
 */
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IConfigurationValue<T>
    {
        string SettingKey { get; }

        IWatchable<T> CurrentValue { get; }

        IWatchable<bool> RequiresReboot { get; }
    }
}
