/*
 * Exposes a cloud service to device callers by forwarding each watchable and each operation
 * straight to the wrapped ServiceCloud, adding no state of its own.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class ProxyCloud : Proxy<ServiceCloud>, IProxyCloud
    {
        public ProxyCloud(ServiceCloud aService, IDevice aDevice)
            : base(aService, aDevice)
        {
        }

        /// <summary>
        /// Explicit interface members route IProxy.Device and IDisposable.Dispose to the base Proxy
        /// implementation.
        /// </summary>
        IDevice IProxy.Device { get { return Device; } }
        void IDisposable.Dispose() { base.Dispose(); }

        public IWatchable<bool> Connected { get { return service.Connected; } }

        public IWatchable<string> AccountId { get { return service.AccountId; } }

        public IWatchable<string> AssociationStatus { get { return service.AssociationStatus; } }

        public Task GetChallengeResponse(string aChallenge) { return service.GetChallengeResponse(aChallenge); }
        public Task SetAssociated(string aToken, bool aAssociated) { return service.SetAssociated(aToken, aAssociated); }
    }
}
