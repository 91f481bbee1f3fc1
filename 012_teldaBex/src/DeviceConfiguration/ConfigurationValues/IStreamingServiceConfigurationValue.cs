/*
 * A streaming service id paired with its visibility setting.
 */
namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IStreamingServiceConfigurationValue
    {
        string ServiceId { get; }

        IEnumConfigurationValue Visibility { get; }
    }
}
