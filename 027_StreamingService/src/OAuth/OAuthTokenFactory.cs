/*
 * Builds OAuthToken instances bound to one service id, log, thread and login handler, either from
 * a freshly issued service token or from stored details.
 */
using meldaTo;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    internal class OAuthTokenFactory : IOAuthTokenFactory
    {
        private readonly string serviceId;
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly IOAuthLoginHandler loginHandler;

        public OAuthTokenFactory(string serviceId, ILog log, IWatchableThread thread, IOAuthLoginHandler loginHandler)
        {
            this.serviceId = serviceId;
            this.log = log;
            this.thread = thread;
            this.loginHandler = loginHandler;
        }
        /// <summary>
        /// Used after login, so the token starts valid with its expiry timer running.
        /// </summary>
        public IOAuthToken Create(CyreTro.MediaEndpoint.Support.OAuthToken token, string tokenId, string username)
        {
            return new OAuthToken(
                log,
                thread,
                loginHandler,
                token,
                serviceId,
                tokenId,
                username);
        }

        /// <summary>
        /// Used for stored tokens, so the token starts expired and begins a refresh at once.
        /// </summary>
        public IOAuthToken Create(OAuthTokenDetails details)
        {
            return new OAuthToken(
                log,
                thread,
                loginHandler,
                details);
        }
    }
}
