/*
 * Reasons a device may report for configuration being unsupported.
 */
namespace teldaBex.DeviceConfiguration
{
    public enum EUnsupportedConfigurationReason
    {
        None,
        Unavailable,
        IsInFallback,
        NoConfigAppService,
        Unknown
    }
}
