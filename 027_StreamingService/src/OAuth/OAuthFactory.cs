/*
 * Keeps per-service login handlers and token factories, and builds the credential subscriptions
 * and logins that need them. AddService must run for a service id before
 * CreateCredentialsSubscription or CreateLogin, which otherwise throw from their lookups. Both
 * dictionaries are guarded by the lock on loginHandlers and are changed together, so lookups see a
 * service as either fully registered or not. Registration also hands the handler and token factory
 * to the shared token registry.
 */
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using meldaTo;
using System;
using System.Collections.Generic;

namespace StreamingService.OAuth
{
    public class OAuthFactory : IOAuthFactory
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly IOAuthTokenRegistry tokenRegistry;
        /// <summary>
        /// Passed on as each subscription's long lived flag, so in multi-user mode subscriptions
        /// only select long lived tokens that the service status names.
        /// </summary>
        private readonly bool isMultiUser;
        private readonly IDictionary<string, IOAuthLoginHandler> loginHandlers;
        private readonly IDictionary<string, IOAuthTokenFactory> tokenFactories;

        public OAuthFactory(
            ILog log,
            IWatchableThread thread,
            IOAuthTokenRegistry tokenRegistry,
            bool isMultiUser)
        {
            this.log = log;
            this.thread = thread;
            this.tokenRegistry = tokenRegistry;
            this.isMultiUser = isMultiUser;

            loginHandlers = new Dictionary<string, IOAuthLoginHandler>();
            tokenFactories = new Dictionary<string, IOAuthTokenFactory>();
        }

        public void AddService(string serviceId, IOAuthLoginHandler handler)
        {
            lock (loginHandlers)
            {
                // A duplicate id throws before anything is added, keeping both dictionaries and
                // the registry in step.
                if (loginHandlers.ContainsKey(serviceId) || tokenFactories.ContainsKey(serviceId))
                    throw new InvalidOperationException("Service has already been registered");

                loginHandlers.Add(serviceId, handler);

                var oauthTokenFactory = new OAuthTokenFactory(
                    serviceId,
                    log,
                    thread,
                    handler);

                tokenFactories.Add(serviceId, oauthTokenFactory);

                // The registry call is made inside the lock, together with both dictionary
                // additions.
                tokenRegistry.RegisterService(serviceId, handler, oauthTokenFactory);
            }
        }

        public bool IsServiceSupported(string serviceId)
        {
            lock (loginHandlers)
            {
                return loginHandlers.ContainsKey(serviceId);
            }
        }

        public ICredentialsSubscription CreateCredentialsSubscription(
            string serviceId,
            IProxyOAuth proxyOAuth)
        {
            return new OAuthCredentialsSubscription(
                serviceId,
                log,
                proxyOAuth,
                thread,
                GetHandler(serviceId),
                tokenRegistry,
                isMultiUser);
        }

        /// <summary>
        /// Each call returns a new login whose created tokens are passed to the registry through
        /// the watchable thread.
        /// </summary>
        public IOAuthLogin CreateLogin(string serviceId)
        {
            return new OAuthLogin(
                serviceId,
                GetFactory(serviceId),
                GetHandler(serviceId),
                log,
                // The registry watches the token's state, which is done on the watchable thread.
                onTokenCreated: token => thread.Execute(() => tokenRegistry.Register(token)));
        }

        private IOAuthLoginHandler GetHandler(string serviceId)
        {
            lock (loginHandlers)
            {
                if (!loginHandlers.TryGetValue(serviceId, out var handler))
                    throw new Exception("Unable to get handler. Service doesn't exist.");

                return handler;
            }
        }

        private IOAuthTokenFactory GetFactory(string serviceId)
        {
            lock (loginHandlers)
            {
                if (!tokenFactories.TryGetValue(serviceId, out var factory))
                    throw new Exception("Unable to get token factory. Service doesn't exist.");

                return factory;
            }
        }
    }

    public static class OAuthFactoryExtensions
    {
        /// <summary>
        /// Registers the one built-in service id with a handler built from the given HTTP client
        /// factory and log; calling this twice on the same factory throws from AddService.
        /// </summary>
        public static void PopulateWithServices(this IOAuthFactory credentialsSubscriptionFactory, CyreTro.Os.App.HttpClients.IHttpClientFactory httpClientFactory, ILog log)
        {
            credentialsSubscriptionFactory.AddService("tidalhifi.com", StreamingServiceTidal.GetOAuthHandler(httpClientFactory, log));
        }
    }
}
