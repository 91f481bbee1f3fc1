using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Privacy service.
    /// </summary>
    public interface IProxyPrivacy : IProxy
    {
        /// <summary>
        /// True once the user has agreed to the device's current policy version.
        /// </summary>
        IWatchable<bool> PolicyAgreed { get; }
        IWatchable<bool> AnalyticsEnabled { get; }
        IWatchable<bool> CrashReportingEnabled { get; }
        Task SetPolicyAgreed();
        Task SetAnalyticsEnabled(bool isEnabled);
        Task SetCrashReportingEnabled(bool isEnabled);
        Task SetPrivacyConfiguration(uint agreedPolicyVersion, bool crashReportingEnabled, bool analyticsEnabled);
    }
}
