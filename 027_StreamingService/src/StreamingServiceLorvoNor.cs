/*
 * Assembles the LorvoNor streaming service from factories. The credentials verifier and the
 * endpoint factory are lambdas that capture the caller's log, thread, HTTP client factory,
 * localisation and logging flag. The username and password backed service invokes them later.
 * CreateEndpoint turns stored credentials and a subscription into a media endpoint: it builds two
 * REST clients and an authenticator, and hands the result to the callbacks through the media
 * endpoint factory.
 */
using System;
using System.Threading;
using CyreTro.MediaEndpoint.Support;
using meldaTo;
using CyreTro.LorvoNor;
using CyreTro.LorvoNor.MediaEndpoint;
using System.Net.Http;
using StreamingService.OAuth;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

namespace StreamingService
{
    /// <summary>
    /// Builds the LorvoNor service as a username and password backed streaming service. It
    /// requires a radio source in the room, and the endpoint is created only once credentials and a
    /// subscription exist.
    /// </summary>
    public static class StreamingServiceLorvoNor
    {
        public const String kSupportedFirmware = "Davaar 58";
        public const string kServiceId = "lorvonor.com";
        public const string kServiceName = "LorvoNor";
        /// <summary>
        /// The API and favourites addresses are read each time a client is made, so a setting can
        /// point them at another host, such as a stand-in on this machine.
        /// </summary>
        public static String kBaseUri = "https://api.lorvonor.com/";
        private const String kBaseArtworkUri = "https://arts.lorvonor.com";
        public static String kBaseFavouritesUri = "https://lorvonor.com/player/";

        public static IOwnedStreamingService Create
            (meldaTo.ILog log,
            IWatchableThread thread,
            IOAuthFactory oauthFactory,
            IHttpClientFactory httpClientFactory,
            Boolean verboseHttpLogging,
            Func<String[], CyreTro.LorvoNor.MediaEndpoint.ILocalisation> lorvoNorLocalisation,
            IObservable<IStandardRoom> observableRoom,
            ILocalisedTextProvider textProvider = null)
        {
            // Neither factory runs here; the service calls them later, and each call makes a new
            // verifier or a new endpoint.
            var parameters = new UsernamePasswordBackedStreamingServiceConstructionParams(kServiceId, new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                CredentialsVerifierFactory = () => CreateCredentialsVerifier(log, httpClientFactory),
                EndpointFactory = new UsernamePasswordBackedEndpointFactory(
                    (c, s, ct, sc, fc) =>
                    CreateEndpoint(log, thread, httpClientFactory, lorvoNorLocalisation, verboseHttpLogging, c, s, ct, sc, fc))
            };

            return new UsernamePasswordBackedStreamingService(log, observableRoom, SourceSelectionPolicies.RadioSourceRequired, parameters);
        }

        private static ICredentialsVerifier CreateCredentialsVerifier(meldaTo.ILog log, IHttpClientFactory httpClientFactory)
            => new LorvoNorCredentialsVerifier(httpClientFactory, kBaseUri, log);

        public static void CreateEndpoint
            (meldaTo.ILog log,
            IWatchableThread thread,
            IHttpClientFactory httpClientFactory,
            Func<String[], CyreTro.LorvoNor.MediaEndpoint.ILocalisation> lorvoNorLocalisation,
            Boolean verboseHttpLogging,
            IPasswordCredentials credentials,
            ICredentialsServiceSubscription subscription,
            CancellationToken cancellationToken,
            Action<IProxyMediaEndpoint> successCallback,
            Action<Exception> failureCallback)
        {
            // Each REST client gets its own HttpClient from the factory. The main API and the
            // favourites host use separate base addresses but share the verbose logging flag.
            var restApi = new RestApi(kBaseUri, log, kServiceName, httpClientFactory.CreateClient());
            restApi.LoggingEnabled = verboseHttpLogging;

            var restApiFavourites = new RestApi(kBaseFavouritesUri, log, kServiceName, httpClientFactory.CreateClient());
            restApiFavourites.LoggingEnabled = verboseHttpLogging;

            // The authenticator is tied to the stored subscription and the username only; the
            // password is not passed to it here.
            var authenticator = new LorvoNorCredentialsServiceAuthenticator(thread, subscription, credentials.Username);

            var factory = new CyreTro.LorvoNor.MediaEndpoint.LorvoNorMediaEndpointFactory(
                authenticator,
                new TagManager(),
                thread,
                lorvoNorLocalisation,
                log,
                restApi,
                restApiFavourites,
                kBaseArtworkUri
                );

            // Nothing is returned: the endpoint or the error reaches the caller only through
            // successCallback or failureCallback. The cancellation token is passed through to the
            // factory.
            factory.Create(cancellationToken, successCallback, failureCallback);
        }

        /// <summary>
        /// The (empty) labels for every locale.
        /// </summary>
        public static Func<String[], CyreTro.LorvoNor.MediaEndpoint.ILocalisation> DefaultLocalisation() => locale => new Localisation();

        /// <summary>
        /// Declares no members of its own and is used only by DefaultLocalisation.
        /// </summary>
        private class Localisation : CyreTro.LorvoNor.MediaEndpoint.ILocalisation
        {
            public Localisation()
            {
            }
        }
    }
}
