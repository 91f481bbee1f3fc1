/*
 * Connects the TIDAL service to the OAuth-backed streaming service framework. Create builds
 * construction parameters whose endpoint factory captures the log, thread, HTTP client factory,
 * localisation and logging flag. That factory forwards each call's credentials, subscription,
 * cancellation token and two callbacks to CreateEndpoint. CreateEndpoint builds a fresh session,
 * REST client, authenticator and media endpoint factory for every call and reports the outcome
 * through the callbacks. GetOAuthHandler separately supplies the login handler against the
 * authorisation base URI, and DefaultLocalisation builds a label function that fits Create's
 * tidalLocalisation parameter.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Tidal;
using CyreTro.Tidal.MediaEndpoint;
using StreamingService.OAuth;

namespace StreamingService
{
    public static class StreamingServiceTidal
    {
        public const string kSupportedFirmware = "Davaar 80";
        
        /// <summary>
        /// Passed as the id in the construction parameters built by Create.
        /// </summary>
        public const string kServiceId = "tidalhifi.com";
        public const string kServiceName = "TIDAL";

        /// <summary>
        /// These four values are used only by GetOAuthHandler, in the order the Options constructor
        /// takes them.
        /// </summary>
        const string kOAuthClientId = "YOUR_TIDAL_CLIENT_ID";
        const string kOAuthClientSecret = "";
        const string kOAuthScope = "r_usr+w_usr";
        const string kOAuthLoginRedirect = "https://www.vendor.example/signin-oidc";

        /// <summary>
        /// Each call creates a new RestApi with its own HTTP client from the factory, aimed at
        /// TidalSessionOptions.kDefaultAuthBaseUri, and wraps it in a new TidalOAuthHandler.
        /// Verbose HTTP logging is not set here, unlike in CreateEndpoint.
        /// </summary>
        public static IOAuthLoginHandler GetOAuthHandler(IHttpClientFactory httpClientFactory, ILog log)
        {
            var restapi = new RestApi(
                TidalSessionOptions.kDefaultAuthBaseUri,
                log,
                kServiceName,
                httpClientFactory.CreateClient());

            var options = new TidalOAuthHandler.Options(
                kOAuthClientId,
                kOAuthClientSecret,
                kOAuthScope,
                kOAuthLoginRedirect);

            return new TidalOAuthHandler(restapi, options);
        }

        /// <summary>
        /// textProvider feeds only the status texts here. The section labels come from
        /// tidalLocalisation, which the caller supplies, for example from DefaultLocalisation with
        /// the same provider.
        /// </summary>
        public static IOwnedStreamingService Create(
            ILog log,
            IWatchableThread thread,
            IOAuthFactory oauthFactory,
            IHttpClientFactory httpClientFactory,
            bool verboseHttpLogging,
            Func<string[], ILocalisation> tidalLocalisation,
            IObservable<IStandardRoom> observableRoom,
            ILocalisedTextProvider textProvider = null)
        {
            // The lambda's five arguments are, in order, the credentials, the subscription, the
            // cancellation token, and the success and failure callbacks. Everything else is
            // captured from Create's parameters, so every endpoint built for this service shares
            // the same log, thread and client factory.
            var param = new OAuthBackedStreamingServiceConstructionParams(kServiceId, new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                EndpointFactory = new OAuthBackedEndpointFactory((c, s, ct, sc, fc) =>
                    CreateEndpoint(log, 
                        thread,
                        httpClientFactory,
                        tidalLocalisation,
                        verboseHttpLogging,
                        c, 
                        s, 
                        ct, 
                        sc, 
                        fc))
            };

            // The PlaylistSourceRequired policy is passed as the source selection policy, and
            // oauthFactory is handed straight through.
            return new OAuthBackedStreamingService(log,
                oauthFactory, 
                observableRoom,
                new SourceSelectionPolicyDelegate(SourceSelectionPolicies.PlaylistSourceRequired),
                param);
        }

        /// <summary>
        /// Runs once per endpoint request. Every call builds its own session options, REST client,
        /// authenticator and tag manager, so endpoints share only the captured log, thread,
        /// factories and localisation.
        /// </summary>
        private static void CreateEndpoint(
            ILog log,
            IWatchableThread thread,
            IHttpClientFactory httpClientFactory,
            Func<string[], ILocalisation> tidalLocalisation,
            bool verboseHttpLogging,
            IOAuthCredentials credentials,
            IOAuthCredentialsSubscription subscription,
            CancellationToken cancellationToken,
            Action<IProxyMediaEndpoint> successCallback,
            Action<Exception> failureCallback)
        {
            // The session uses the production API, a GUID string generated on each call, and the
            // token id from the current credentials, so credentials must be non-null here.
            var tidalSessionOptions = new TidalSessionOptions(ETidalApi.Production, Guid.NewGuid().ToString(), credentials.TokenId);

            // Unlike GetOAuthHandler, this client targets the session base URI and honours the
            // verbose logging flag.
            var restapi = new RestApi(
                tidalSessionOptions.BaseUri,
                log,
                kServiceName,
                httpClientFactory.CreateClient())
            {
                LoggingEnabled = verboseHttpLogging
            };

            // The authenticator shares the session's REST client and receives the subscription
            // passed in by the framework.
            var auth = new TidalOAuthAuthenticator(restapi, subscription);
            var factory = new TidalMediaEndpointFactory(auth, new TagManager(), thread, tidalLocalisation, log, restapi, tidalSessionOptions);
            // The outcome is reported only through the callbacks. The anonymous delegate adapts
            // the factory's IStreamingServiceMediaEndpoint callback to successCallback's
            // IProxyMediaEndpoint parameter, and failures go straight to failureCallback.
            factory.Create(cancellationToken,
                delegate (IStreamingServiceMediaEndpoint ep) { successCallback(ep); }, failureCallback);
        }

        /// <summary>
        /// The section labels for every locale, read from the text provider (English when it has
        /// none) each time they are shown.
        /// </summary>
        public static Func<string[], ILocalisation> DefaultLocalisation(ILocalisedTextProvider textProvider)
        {
            // T returns a deferred lookup rather than a string. The key is prefixed "Tidal.", so
            // "ArtistTab" is read as "Tidal.ArtistTab" with "Artists" as the default, and a null
            // provider or null result gives the English text.
            Func<string> T(string key, string text) => () => textProvider?.Text("Tidal." + key, text) ?? text;
            // Arguments bind by position and all have type Func<string>, so a swapped pair still
            // compiles and shows the wrong label. Keep this order equal to the Localisation
            // constructor's parameter order.
            var localisation = new Localisation(
                T("ArtistTab", "Artists"),
                T("AlbumTab", "Albums"),
                T("PlaylistTab", "Playlists"),
                T("TrackTab", "Tracks"),
                T("MyArtists", "My artists"),
                T("MyAlbums", "My albums"),
                T("MyPlaylists", "My playlists"),
                T("MyTracks", "My tracks"),
                T("UserPlaylists", "Your playlists"),
                T("NewAlbums", "New albums"),
                T("NewPlaylists", "New playlists"),
                T("NewTracks", "New tracks"),
                T("RecommendedAlbums", "Recommended albums"),
                T("RecommendedPlaylists", "Recommended playlists"),
                T("RecommendedTracks", "Recommended tracks"),
                T("TopAlbums", "Top albums"),
                T("TopTracks", "Top tracks"),
                T("ExclusivePlaylists", "Exclusive playlists"),
                T("WhatsNewTab", "What's new"),
                T("TidalRisingTab", "Rising"),
                T("GenreTab", "Genres"),
                T("LocalAlbums", "Local albums"),
                T("LocalPlaylists", "Local playlists"),
                T("LocalTracks", "Local tracks"),
                T("MyTidalTab", "My TIDAL"));
            // The locale array is ignored; every call of the returned function gets the same
            // Localisation instance.
            return locale => localisation;
        }

        /// <summary>
        /// Adapts the 25 label functions to ILocalisation. Each property calls its function on
        /// every read and caches nothing, so a different provider result shows on the next read.
        /// </summary>
        class Localisation : ILocalisation
        {
            private readonly Func<string> artistTab;
            private readonly Func<string> albumTab;
            private readonly Func<string> playlistTab;
            private readonly Func<string> trackTab;
            private readonly Func<string> myArtists;
            private readonly Func<string> myAlbums;
            private readonly Func<string> myPlaylists;
            private readonly Func<string> myTracks;
            private readonly Func<string> userPlaylists;
            private readonly Func<string> newAlbums;
            private readonly Func<string> newPlaylists;
            private readonly Func<string> newTracks;
            private readonly Func<string> recommendedAlbums;
            private readonly Func<string> recommendedPlaylists;
            private readonly Func<string> recommendedTracks;
            private readonly Func<string> topAlbums;
            private readonly Func<string> topTracks;
            private readonly Func<string> exclusivePlaylists;
            private readonly Func<string> localAlbums;
            private readonly Func<string> localPlaylists;
            private readonly Func<string> localTracks;
            private readonly Func<string> whatsNewTab;
            private readonly Func<string> tidalRisingTab;
            private readonly Func<string> genreTab;
            private readonly Func<string> myTidalTab;

            /// <summary>
            /// Parameter order differs from the field declaration order, because the local labels
            /// come after the what's new, rising and genre tabs. Only this parameter order matters
            /// to callers.
            /// </summary>
            public Localisation(
                Func<string> artistTab,
                Func<string> albumTab,
                Func<string> playlistTab,
                Func<string> trackTab,
                Func<string> myArtists,
                Func<string> myAlbums,
                Func<string> myPlaylists,
                Func<string> myTracks,
                Func<string> userPlaylists,
                Func<string> newAlbums,
                Func<string> newPlaylists,
                Func<string> newTracks,
                Func<string> recommendedAlbums,
                Func<string> recommendedPlaylists,
                Func<string> recommendedTracks,
                Func<string> topAlbums,
                Func<string> topTracks,
                Func<string> exclusivePlaylists,
                Func<string> whatsNewTab,
                Func<string> tidalRisingTab,
                Func<string> genreTab,
                Func<string> localAlbums,
                Func<string> localPlaylists,
                Func<string> localTracks,
                Func<string> myTidalTab)
            {

                this.artistTab = artistTab;
                this.albumTab = albumTab;
                this.playlistTab = playlistTab;
                this.trackTab = trackTab;
                this.myArtists = myArtists;
                this.myAlbums = myAlbums;
                this.myPlaylists = myPlaylists;
                this.myTracks = myTracks;
                this.userPlaylists = userPlaylists;
                this.newAlbums = newAlbums;
                this.newPlaylists = newPlaylists;
                this.newTracks = newTracks;
                this.recommendedAlbums = recommendedAlbums;
                this.recommendedPlaylists = recommendedPlaylists;
                this.recommendedTracks = recommendedTracks;
                this.topAlbums = topAlbums;
                this.topTracks = topTracks;
                this.exclusivePlaylists = exclusivePlaylists;
                this.whatsNewTab = whatsNewTab;
                this.tidalRisingTab = tidalRisingTab;
                this.genreTab = genreTab;
                this.localAlbums = localAlbums;
                this.localPlaylists = localPlaylists;
                this.localTracks = localTracks;
                this.myTidalTab = myTidalTab;
            }

            public string ArtistTab => artistTab();

            public string AlbumTab => albumTab();

            public string PlaylistTab => playlistTab();

            public string TrackTab => trackTab();

            /// <summary>
            /// The Favourite properties read the my* functions, which DefaultLocalisation fills
            /// from the "My..." keys.
            /// </summary>
            public string FavouriteArtists => myArtists();

            public string FavouriteAlbums => myAlbums();

            public string FavouritePlaylists => myPlaylists();

            public string FavouriteTracks => myTracks();

            public string UserPlaylists => userPlaylists();

            public string NewAlbums => newAlbums();

            public string NewPlaylists => newPlaylists();

            public string NewTracks => newTracks();

            public string RecommendedAlbums => recommendedAlbums();

            public string RecommendedPlaylists => recommendedPlaylists();

            public string RecommendedTracks => recommendedTracks();

            public string TopAlbums => topAlbums();

            public string TopTracks => topTracks();

            public string ExclusivePlaylists => exclusivePlaylists();

            public string WhatsNewTab => whatsNewTab();

            public string TidalRisingTab => tidalRisingTab();

            public string GenreTab => genreTab();

            public string LocalAlbums => localAlbums();

            public string LocalPlaylists => localPlaylists();

            public string LocalTracks => localTracks();

            public string MyTidalTab => myTidalTab();
        }
    }
}
