/*
 * One source's type and system name, with its name and visibility settings.
 */
namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface ISourceConfigurationValue
    {
        string SourceType { get; }
        string SourceSystemName { get; }
        IStringConfigurationValue Name { get; }
        IEnumConfigurationValue Visibility { get; }
    }
}
