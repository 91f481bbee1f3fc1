/*
 * Exposes a ServicePrivacy through IProxyPrivacy by forwarding each watchable and each setter
 * straight to the wrapped service, with no state or checks of its own. The service and device go
 * to the Proxy base. The explicit IProxy and IDisposable members route back to that base, so
 * disposing through either interface runs the base disposal.
 */
using CyreTro.Os.App;
using System;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    public class ProxyPrivacy : Proxy<ServicePrivacy>, IProxyPrivacy
    {
        public ProxyPrivacy(ServicePrivacy service, IDevice device)
            : base(service, device)
        {
        }

        public IWatchable<bool> PolicyAgreed => service.PolicyAgreed;

        public IWatchable<bool> AnalyticsEnabled => service.AnalyticsEnabled;

        public IWatchable<bool> CrashReportingEnabled => service.CrashReportingEnabled;

        public Task SetPolicyAgreed()
            => service.SetPolicyAgreed();

        public Task SetAnalyticsEnabled(bool isEnabled)
            => service.SetAnalyticsEnabled(isEnabled);

        public Task SetCrashReportingEnabled(bool isEnabled)
            => service.SetCrashReportingEnabled(isEnabled);

        public Task SetPrivacyConfiguration(uint agreedPolicyVersion, bool crashReportingEnabled, bool analyticsEnabled)
            => service.SetPrivacyConfiguration(
                agreedPolicyVersion: agreedPolicyVersion,
                crashReportingEnabled: crashReportingEnabled,
                analyticsEnabled: analyticsEnabled);

        IDevice IProxy.Device => base.Device;

        void IDisposable.Dispose()
            => base.Dispose();
    }
}
