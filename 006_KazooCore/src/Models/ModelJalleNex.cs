/*
 * Keeps a cloud account session and its associated local devices as watchable values, and rebuilds
 * the service chain whenever the feed overrides change. A changed overrides value tears down the
 * previous authentication, poller and device watcher and builds new ones. The poller uses the
 * authentication, and the device watcher combines the poller's devices, the product list and the
 * auth status. Auth status changes become a ModelAuthStatus carrying a login URL while logged out,
 * and each device set is copied into Devices. Login, Logout and Refresh do nothing until overrides
 * have arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.JalleNex;
using CyreTro.Os.JalleNex.Authentication;
using CyreTro.Os.JalleNex.DeviceAssociation;
using meldaTo;

namespace Kazoo.Core.Models
{
    public class ModelJalleNex : IModelJalleNex, IDisposable
    {
        private readonly IDisposable feedOverridesWatcher;
        private readonly Watchable<IEnumerable<IAssociatedLocalDevice>> devices;
        private readonly Watchable<IModelAuthStatus> status;
        private JalleNexAuthentication apiAuthentication;
        private AssociatedDevicesWatcher deviceCollection;
        private IDisposable apiAuthWatcher;
        private IDisposable deviceCollectionWatcher;
        private IFeedOverrides feedOverrides;
        private AssociatedDevicesPoller devicePoller;
        private bool disposed;
        /// <summary>
        /// One value for the instance's lifetime, passed both to the login URL builder and to the
        /// redirect parser in Login.
        /// </summary>
        private string csrfToken = Guid.NewGuid().ToString("N");

        public ModelJalleNex(IWatchableThread thread, IHttpClientFactory httpClientFactory, IWatchableUnordered<IProxyProduct> products, IWatchable<IFeedOverrides> feedOverridesWatchable, ILog log)
        {
            // Subscribers start with no devices and a logged-out status whose login URL is empty.
            devices = new Watchable<IEnumerable<IAssociatedLocalDevice>>(thread, "devices", Enumerable.Empty<IAssociatedLocalDevice>());
            status = new Watchable<IModelAuthStatus>(thread, "status", new ModelAuthStatus() { AuthStatus = new AuthenticationStatusEmpty(), Uri = string.Empty });
            feedOverridesWatcher = feedOverridesWatchable.CreateWatcher(v =>
                {
                    // The first value always counts as a change; later ones count only when one of
                    // the six cloud settings differs.
                    var overridesChanged = feedOverrides == null;
                    if (feedOverrides != null)
                    {
                        overridesChanged = feedOverrides.CloudAuthenticationEndpoint != v.CloudAuthenticationEndpoint
                                           || feedOverrides.CloudAssociationsEndpoint != v.CloudAssociationsEndpoint
                                           || feedOverrides.CloudClientId != v.CloudClientId
                                           || feedOverrides.CloudUserInfoEndpoint != v.CloudUserInfoEndpoint
                                           || feedOverrides.CloudAuthenticationRedirectUrl != v.CloudAuthenticationRedirectUrl
                                           || feedOverrides.CloudApiEndpointBase != v.CloudApiEndpointBase;
                    }

                    feedOverrides = v;
                    if (overridesChanged)
                    {
                        // Clear the public devices, then release the old watchers before the
                        // objects they watch.
                        devices.Update(Enumerable.Empty<IAssociatedLocalDevice>());
                        deviceCollectionWatcher?.Dispose();
                        apiAuthWatcher?.Dispose();
                        deviceCollection?.Dispose();
                        devicePoller?.Dispose();
                        apiAuthentication?.Dispose();

                        // The token endpoint is StubTokenEndpoint, whose methods throw
                        // NotSupportedException; user info and the association_management scope
                        // check are built from the new overrides.
                        var tokenEndpoint = new StubTokenEndpoint();
                        var userInfo = new UserInfoEndpoint(new Uri(feedOverrides.CloudUserInfoEndpoint), httpClientFactory, log);
                        apiAuthentication = new JalleNexAuthentication(thread, tokenEndpoint, userInfo, new BearerTokenValidator(new[] { "association_management" }, log), log);
                        devicePoller = new AssociatedDevicesPoller(thread, httpClientFactory, apiAuthentication, feedOverrides.CloudApiEndpointBase, log);
                        deviceCollection = new AssociatedDevicesWatcher(thread, products, devicePoller.Devices, apiAuthentication.Status, log);
                        // The parameter status shadows the field, hence this.status below. Each
                        // logged-out status gets a freshly built login URL with a new Guid, while
                        // a logged-in status gets an empty URL.
                        apiAuthWatcher = apiAuthentication.Status.CreateWatcher(status =>
                        {
                            var url = status.IsLoggedIn
                                ? string.Empty
                                : AuthenticationEndpointHelper.CreateAuthEndpointUrl(feedOverrides.CloudAuthenticationEndpoint,
                                    csrfToken, feedOverrides.CloudClientId, feedOverrides.CloudAuthenticationRedirectUrl,
                                    false, Guid.NewGuid(), new[] { "association_management" });

                            this.status.Update(new ModelAuthStatus
                            {
                                AuthStatus = status,
                                Uri = url
                            });
                        });

                        deviceCollectionWatcher = deviceCollection.Devices.CreateWatcher(d => { devices.Update(new List<IAssociatedLocalDevice>(d)); });
                    }
                });
        }
        public IWatchable<IEnumerable<IAssociatedLocalDevice>> Devices => devices;

        public IWatchable<IModelAuthStatus> Status => status;

        /// <summary>
        /// The last two entries are null until overrides arrive.
        /// </summary>
        public string[] CookieDomains => new []
        {
            // Add a domain for the redirect domain during login so we can clear out the session cookie when we log out.
            "https://www.vendor.example",
            feedOverrides?.CloudAuthenticationRedirectUrl,
            feedOverrides?.CloudAuthenticationEndpoint
        };

        public void Logout()
        {
            apiAuthentication?.Logout();
        }

        /// <summary>
        /// Returns true only when overrides are known and the redirect yields an access code, which
        /// is passed to the current authentication.
        /// </summary>
        public bool Login(Uri uri)
        {
            if (feedOverrides != null)
            {
                if(AuthenticationEndpointHelper.ParseAuthRedirectForAccessCode(
                    uri, csrfToken, feedOverrides.CloudAuthenticationRedirectUrl,false) is string authCode)
                {
                    apiAuthentication?.Login(authCode);
                    return true;
                }
            }
            return false;
        }

        public void Refresh()
        {
            devicePoller?.CheckNow();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs once; later calls, or calls with disposing false, do nothing.
            if (!disposed && disposing)
            {
                disposed = true;

                // Empty the devices first, then stop the overrides watcher so no new chain is
                // built during teardown; the nulled fields make later Logout and Refresh calls
                // no-ops.
                devices.Update(Enumerable.Empty<IAssociatedLocalDevice>());

                feedOverridesWatcher.Dispose();
                deviceCollectionWatcher?.Dispose();
                deviceCollectionWatcher = null;

                apiAuthWatcher?.Dispose();
                apiAuthWatcher = null;

                deviceCollection?.Dispose();
                deviceCollection = null;

                devicePoller?.Dispose();
                devicePoller = null;

                apiAuthentication?.Dispose();
                apiAuthentication = null;

                devices.Dispose();
                status.Dispose();
            }
        }
    }

    /// <summary>
    /// Pairs an authentication status with the login URL to show.
    /// </summary>
    class ModelAuthStatus: IModelAuthStatus
    {
        public IAuthenticationStatus AuthStatus { get; set; }
        public string Uri { get; set; }
    }

    /// <summary>
    /// Initial status: logged out, every string empty, and equal to any other instance of this
    /// type.
    /// </summary>
    class AuthenticationStatusEmpty: IAuthenticationStatus
    {
        public string BearerToken => string.Empty;
        public string Email => string.Empty;
        public bool IsLoggedIn => false;
        public string RefreshToken => string.Empty;
        public string UserId => string.Empty;
        public bool Equals(IAuthenticationStatus other)
        {
            return other is AuthenticationStatusEmpty;
        }
    }

    class StubTokenEndpoint : ITokenEndpoint
    {
        public System.Threading.Tasks.Task<RefreshTokenResponse> GetRefreshToken(string authCode, System.Threading.CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public System.Threading.Tasks.Task<RefreshTokenResponse> RenewRefreshToken(string refreshToken, System.Threading.CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }
    }
}
