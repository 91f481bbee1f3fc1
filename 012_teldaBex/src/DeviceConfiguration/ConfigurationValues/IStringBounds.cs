/*
 * Minimum and maximum length allowed for a string setting.
 */
namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IStringBounds
    {
        int MinLength { get; }
        int MaxLength { get; }
    }
}
