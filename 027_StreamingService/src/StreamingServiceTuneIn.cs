/*
 * Connects the TuneIn service to the username-and-password streaming service framework. Create
 * fills construction parameters with several pieces: an endpoint factory that forwards each call
 * to CreateEndpoint, a masking function for credential data, a factory that makes a new
 * credentials verifier on each call, and the caller's login and logout hooks. CreateEndpoint
 * builds a REST client, authenticator and media endpoint factory per call, and sets the user name
 * on TuneIn endpoints before reporting success. SetRadioPresetNameOn is a separate helper that
 * points a room's radio presets at the user or at the default presets user.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using Newtonsoft.Json.Linq;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.HttpClients;
using CyreTro.TuneIn;
using CyreTro.TuneIn.MediaEndpoint;
using StreamingService.OAuth;

namespace StreamingService
{
    public static class StreamingServiceTuneIn
    {
        public const string kSupportedFirmware = "Davaar 33";
        public const string kServiceId = "tunein.com";
        public const string kServiceName = "TuneIn";

        private const string kPartnerId = "YOUR_TUNEIN_PARTNER_ID";
        private const string kVerificationApi = "Account.ashx";
        private const string kWorldwideDefaultPresetsUser = "defaultpresets";
        
        public static IOwnedStreamingService Create(
            ILog log,
            IWatchableThread thread,
            IOAuthFactory oauthFactory,
            IHttpClientFactory httpClientFactory,
            bool verboseHttpLogging,
            Func<string, Task> onSuccessfulLogin,
            Func<string, Task> onSuccessfulLogout,
            IObservable<IStandardRoom> observableRoom,
            ILocalisedTextProvider textProvider = null)
        {
            var param = new UsernamePasswordBackedStreamingServiceConstructionParams(
                kServiceId,
                new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                EndpointFactory = new UsernamePasswordBackedEndpointFactory((c, s, ct, sc, fc) =>
                    CreateEndpoint(log, thread, httpClientFactory, verboseHttpLogging, c, s, ct, sc, fc)),
                DSCredentialDataObfuscator = ObfuscateDSCredentialData,
                CredentialsVerifierFactory = () => CreateCredentialsVerifier(log, httpClientFactory),
                OnSuccessfulLogin = onSuccessfulLogin,
                OnSuccessfulLogout = onSuccessfulLogout
            };

            return new UsernamePasswordBackedStreamingService(log,
                observableRoom, 
                new SourceSelectionPolicyDelegate(SourceSelectionPolicies.PlaylistSourceRequired),
                param);
        }

        /// <summary>
        /// Returns a new verifier each time the factory delegate in Create is invoked.
        /// </summary>
        private static ICredentialsVerifier CreateCredentialsVerifier(
            ILog log,
            IHttpClientFactory httpClientFactory)
            => new TuneInCredentialsVerifier(httpClientFactory, kPartnerId, log);

        private static void CreateEndpoint(
            ILog log, 
            IWatchableThread thread,
            IHttpClientFactory httpClientFactory,
            bool verboseHttpLogging,
            IPasswordCredentials credentials,
            ICredentialsServiceSubscription subscription,
            CancellationToken cancellationToken,
            Action<IProxyMediaEndpoint> successCallback, 
            Action<Exception> failureCallback)
        {
            var tuneinSessionOptions = new TuneInSessionOptions(string.Empty);

            var restapi = new RestApi(
                tuneinSessionOptions.BaseUri,
                log,
                StreamingServiceTuneIn.kServiceName,
                httpClientFactory.CreateClient())
            {
                LoggingEnabled = verboseHttpLogging
            };

            // Unlike the TIDAL authenticator, this one takes the watchable thread along with the
            // subscription.
            var auth = new TuneInCredentialsServiceAuthenticator(thread, subscription);
            var factory = new TuneInMediaEndpointFactory(auth, new TagManager(), thread, log, restapi, tuneinSessionOptions);
            factory.Create(cancellationToken,
                delegate (IStreamingServiceMediaEndpoint ep)
                {
                    // Endpoints that are not ITuneInEndpoint pass through untouched. For TuneIn
                    // endpoints, a null credentials object or null Username sets the name to empty
                    // rather than null.
                    if (ep is ITuneInEndpoint tuneinep)
                        tuneinep.Username = credentials?.Username ?? string.Empty;
                    successCallback(ep);
                }, failureCallback);            
        }

        /// <summary>
        /// Null or empty data is returned as is. Otherwise the partnerId value is replaced, so
        /// {"partnerId": "abc"} becomes {"partnerId": "********"}. The pattern needs exactly one
        /// space after the colon.
        /// </summary>
        static string ObfuscateDSCredentialData(string data)
        {
            if (string.IsNullOrEmpty(data))
                return data;
            
            return Regex.Replace(data, "partnerId\": \".*\"", "partnerId\": \"********\"");
        }
        
        /// <summary>
        /// With login set, the room's preset account becomes username; otherwise it becomes the
        /// default presets user. A null room, or a null task from the room, yields a completed
        /// task, so callers can always await the result.
        /// </summary>
        public static Task SetRadioPresetNameOn(IStandardRoom room, bool login, string username)
        {
            return login ? room?.SetRadioPresetAccount(username) ?? Task.CompletedTask
                         : room?.SetRadioPresetAccount(kWorldwideDefaultPresetsUser) ?? Task.CompletedTask;
        }
    }
}
