using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the OAuth services: the device's public key, update id and service status as
    /// watchables updated on the network thread, the services the device supports, and the token
    /// actions subclasses carry out.
    /// </summary>
    public abstract class ServiceOAuth : Service
    {
        protected Watchable<string> watchablePublicKey;
        protected Watchable<uint> watchableUpdateId;
        protected Watchable<IServiceStatus> watchableServiceStatus;
        protected readonly HashSet<string> supportedServices;

        /// <summary>
        /// Draws the AES keys and IVs that protect tokens; cryptographically random.
        /// </summary>
        protected Random RandomGenerator { get; }

        /// <summary>
        /// The key is empty, the update id 0 and the status null until the device reports them.
        /// </summary>
        protected ServiceOAuth(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            watchablePublicKey = new Watchable<string>(aDevice.Network, "PublicKey", string.Empty);
            watchableUpdateId = new Watchable<uint>(aDevice.Network, "UpdateId", 0);
            watchableServiceStatus = new Watchable<IServiceStatus>(aDevice.Network, "ServiceStatus", null);
            supportedServices = new HashSet<string>();
            RandomGenerator = new SecureRandom();
        }

        public IEnumerable<string> SupportedServiceIds => supportedServices;
        public IWatchable<string> PublicKey => watchablePublicKey;
        public IWatchable<uint> UpdateId => watchableUpdateId;
        public IWatchable<IServiceStatus> ServiceStatus => watchableServiceStatus;

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyOAuth(this, aDevice);
        }

        public abstract Task<IServiceStatus> GetServiceStatus();
        /// <summary>
        /// Sends the token encrypted under the device's public key.
        /// </summary>
        public abstract Task SetToken(string serviceId, string tokenId, string refreshToken, bool isLongLived);
        public abstract Task ClearToken(string serviceId, string tokenId);
        public abstract Task ClearShortLivedToken(string serviceId, string tokenId);
        public abstract Task ClearLongLivedToken(string serviceId, string tokenId);
        public abstract Task ClearShortLivedTokens(string serviceId);
        public abstract Task ClearLongLivedTokens(string serviceId);
        public abstract Task ClearAllTokens(string serviceId);

        public override void Dispose()
        {
            base.Dispose();
            watchablePublicKey.Dispose();
            watchableUpdateId.Dispose();
            watchableServiceStatus.Dispose();
        }
    }
}
