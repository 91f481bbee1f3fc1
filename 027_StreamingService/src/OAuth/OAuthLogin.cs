/*
 * Runs one login for a service, through either a limited input (device code) flow or a browser
 * redirect, and turns the resulting service token into a registered IOAuthToken. Both paths return
 * a details object at once, whose CompletionCallback is a task that is already running. That task
 * ends in CreateToken, which looks up the username, builds the token through the factory and
 * passes it to onTokenCreated. Failures are logged and rethrown, so the callback task faults. One
 * cancellation source is shared by every handler call, and Dispose releases it together with any
 * poller still running.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Collections.Generic;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    internal class OAuthLogin : IOAuthLogin
    {
        private readonly string serviceId;
        private readonly IOAuthTokenFactory tokenFactory;
        private readonly IOAuthLoginHandler loginHandler;
        private readonly ILog log;
        private CompositeDisposable disposables;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Action<IOAuthToken> onTokenCreated;

        public OAuthLogin(
            string serviceId,
            IOAuthTokenFactory tokenFactory,
            IOAuthLoginHandler loginHandler,
            ILog log,
            Action<IOAuthToken> onTokenCreated)
        {
            this.serviceId = serviceId;
            this.tokenFactory = tokenFactory;
            this.loginHandler = loginHandler;
            this.log = log;
            this.onTokenCreated = onTokenCreated;

            disposables = new CompositeDisposable();
            cancellationTokenSource = new CancellationTokenSource();
            disposables.Add(cancellationTokenSource);
        }

        public IEnumerable<string> CookieDomains => loginHandler.CookieDomains;

        public async Task<LimitedInputFlowDetails> BeginLimitedInputFlow()
        {
            // The handler supplies the verification address, user code and device code. Polling
            // starts here, so the callback is already running when the caller receives it.
            var result = await loginHandler.BeginLimitedInputFlow(cancellationTokenSource.Token);

            return new LimitedInputFlowDetails
            {
                Uri = result.VerificationUrl,
                CompletionCallback = StartLifPoller(result.DeviceCode),
                UserAuthCode = result.UserAuthCode
            };
        }

        /// <summary>
        /// Polls with the device code until the user finishes, then creates the token; the result
        /// is available only through the CompletionCallback task.
        /// </summary>
        private async Task<OAuthTokenDetails> StartLifPoller(string deviceCode)
        {
            var poller = new LifPoller(
                loginHandler,
                1000);

            // Track the poller separately since it is the only Disposable that can be 'used up'
            disposables.Add(poller);

            try
            {
                // This can potentially take an indefinite amount of time until the user
                // completes the workflow. It should get cleaned up by the CompositeDisposable
                // if users uninstall the service.
                var pollResult = await poller.Poll(deviceCode);

                // CompositeDisposable.Remove also disposes the finished poller, so a completed
                // poll does not linger in the composite.
                disposables.Remove(poller);

                var token = await CreateToken(pollResult);

                return new OAuthTokenDetails(token);
            }
            catch (Exception e)
            {
                log.With(nameof(OAuthLogin), nameof(StartLifPoller))
                    .Write("Lif Polling Returned with error - OAuth login not successful", e);

                // The signing process failed.
                throw;
            }
        }

        public string GetLoginUrl()
        {
            return loginHandler.GetLoginUrl();
        }

        public RedirectUrlDetails TryParseRedirectUrl(Uri uri)
        {
            // On success the code exchange starts right away. On failure the caller still gets a
            // callback task, already faulted with NotSupportedException, so both outcomes can be
            // awaited the same way.
            if (loginHandler.TryParseRedirectUrl(uri, out var loginCode))
            {
                return new RedirectUrlDetails()
                {
                    Success = true,
                    CompletionCallback = CompleteRedirectUrl(loginCode)
                };
            }
            else
            {
                return new RedirectUrlDetails()
                {
                    Success = false,
                    CompletionCallback = Task.FromException<OAuthTokenDetails>(new NotSupportedException())
                };
            }
        }

        /// <summary>
        /// Exchanges the login code for the service token, then builds and registers the token
        /// through CreateToken.
        /// </summary>
        private async Task<OAuthTokenDetails> CompleteRedirectUrl(string loginCode)
        {
            try
            {
                var token = await loginHandler.GetInitialToken(
                    loginCode,
                    cancellationTokenSource.Token);

                var tokenDetails = await CreateToken(token);

                return new OAuthTokenDetails(tokenDetails);
            }
            catch (Exception e)
            {
                log.With(nameof(OAuthLogin), nameof(CompleteRedirectUrl))
                    .Write("CompleteRedirectUrl returned with error - OAuth login not successful", e);

                // The signing process failed.
                throw;
            }
        }

        private async Task<IOAuthToken> CreateToken(CyreTro.MediaEndpoint.Support.OAuthToken token)
        {
            // Attempting to fetch username from service. This can throw an error
            // if an incorrect scope is requested.
            // Protecting against Situations such as Qobuz.
            try
            {
                var username = await loginHandler.GetUsernameForToken(
                    token.AccessToken,
                    cancellationTokenSource.Token);

                // The token id is the string form of Hash.Create over the username, not a value
                // from the service. onTokenCreated runs before the token is returned to the
                // caller.
                var outToken = tokenFactory.Create(token, Hash.Create(username).ToString(), username);

                onTokenCreated(outToken);

                return outToken;
            }
            catch (Exception e)
            {
                log.With(nameof(OAuthLogin), nameof(CreateToken))
                    .Write(serviceId + " => " + "AccessToken correctly fetched, but unable to obtain username. Perhaps incorrect scopes have been requested?", e);

                // We didn't manage to successfully login.
                throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the cancellation source and any poller still in the composite; a finished
        /// poller has already been removed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposables.Dispose();
            }
        }
    }
}
