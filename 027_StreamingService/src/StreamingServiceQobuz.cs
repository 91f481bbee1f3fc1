/*
 * Builds the Qobuz streaming service on the username-and-password backed service type, and
 * supplies its localised section labels and browse section tags. Create registers factories for a
 * credentials verifier, a credential masker and endpoints. Each endpoint gets its own session
 * options, REST API and authenticator, built from the stored credentials and the current BaseUri,
 * and then a media endpoint factory that reports through callbacks. One static tag manager backs
 * every endpoint and the section classes. DefaultLocalisation turns a text provider into per-read
 * label lookups with English fallbacks.
 */
using System;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Qobuz;
using CyreTro.Qobuz.MediaEndpoint;
using StreamingService.OAuth;

namespace StreamingService
{
    public static class StreamingServiceQobuz
    {
        public const string kSupportedFirmware = "Davaar 29";

        /// <summary>
        /// StreamingServiceHelpers also reads kServiceId and kServiceName for its id lookups.
        /// </summary>
        public const string kServiceId = "qobuz.com";
        public const string kServiceName = "Qobuz";

        private const string kQobuzAppId = "QOBUZ_APP_ID";
        private const string kVerificationApi = "user/login";

        /// <summary>
        /// The Qobuz API address that the verifier and every endpoint use; a setting can point it
        /// at another host, such as a stand-in on this machine.
        /// </summary>
        public static string BaseUri = QobuzSessionOptions.kDefaultBaseUri;

        /// <summary>
        /// Shared by every endpoint created here and by the section classes below, so their tags
        /// all come from this one instance.
        /// </summary>
        static readonly ITagManager tagManager = new TagManager();

        public static IOwnedStreamingService Create(
            ILog log,
            IWatchableThread thread,
            IOAuthFactory oauthFactory,
            IHttpClientFactory httpClientFactory,
            bool verboseHttpLogging,
            Func<string[], ILocalisation> qobuzLocalisation,
            IObservable<IStandardRoom> observableRoom,
            ILocalisedTextProvider textProvider = null)
        {
            // The verifier factory builds a new verifier on each call; the masker and endpoint
            // factory are delegates that close over Create's arguments.
            var constructionParams =
                new UsernamePasswordBackedStreamingServiceConstructionParams(kServiceId, new
                            DefaultStreamingServiceStatusLocalisation(textProvider))
                {
                    CredentialsVerifierFactory =
                        () => CreateCredentialsVerifier(log, httpClientFactory),
                    DSCredentialDataObfuscator   =
                        ObfuscateDSCredentialData,
                    EndpointFactory              =
                        (c, s, ct, sc, fc)
                            => CreateEndpoint(log,
                                              thread,
                                              httpClientFactory,
                                              qobuzLocalisation,
                                              verboseHttpLogging,
                                              c, s,
                                              ct,
                                              sc,
                                              fc)
                };
            return new UsernamePasswordBackedStreamingService(log, observableRoom, SourceSelectionPolicies.PlaylistSourceRequired,
                                                              constructionParams);
        }

        /// <summary>
        /// Reads BaseUri when called, so a verifier built after BaseUri changes uses the new
        /// address.
        /// </summary>
        private static ICredentialsVerifier CreateCredentialsVerifier(
            ILog log,
            IHttpClientFactory httpClientFactory
        ) => new QobuzCredentialsVerifier(httpClientFactory, kQobuzAppId, log, BaseUri);

        private static void CreateEndpoint(
            ILog log,
            IWatchableThread thread,
            IHttpClientFactory httpClientFactory,
            Func<string[], ILocalisation> localisation,
            bool verboseHttpLogging,
            IPasswordCredentials credentials,
            ICredentialsServiceSubscription subscription,
            System.Threading.CancellationToken cancellationToken,
            Action<IProxyMediaEndpoint> successCallback,
            Action<Exception> failureCallback
        )
        {
            // Credential data seeds the options, then BaseUri replaces the address they carry; the
            // REST API takes its address back from the options, so the two agree.
            var sessionOptions = new QobuzSessionOptions(credentials.Data) { BaseUri = BaseUri };
            // Each endpoint gets a new HTTP client from the factory, and request logging follows
            // verboseHttpLogging.
            var restApi        = new RestApi(sessionOptions.BaseUri, log, kServiceName, httpClientFactory.CreateClient())
            {
                LoggingEnabled = verboseHttpLogging
            };
            // Combines the REST API with the credentials subscription; the media endpoint factory
            // below receives it.
            var authenticator  = new QobuzCredentialsServiceAuthenticator(thread, restApi, subscription);
            var factory =
                new QobuzMediaEndpointFactory(authenticator, tagManager, thread, localisation, log, restApi, sessionOptions);
            // Creation continues inside the factory, which receives the token and both callbacks.
            factory.Create(cancellationToken, successCallback, failureCallback);
        }

        /// <summary>
        /// Null or empty data passes through unchanged; any other value becomes eight asterisks
        /// regardless of its length, so both "abc" and a long token show as "********".
        /// </summary>
        private static string ObfuscateDSCredentialData(string data)
        {
            return string.IsNullOrEmpty(data) ? data : "********";
        }

        /// <summary>
        /// The section labels for every locale, read from the text provider (English when it has
        /// none) each time they are shown.
        /// </summary>
        public static Func<string[], ILocalisation> DefaultLocalisation(ILocalisedTextProvider textProvider)
        {
            // Each label is a closure that asks the provider for "Qobuz." plus the key on every
            // call, so "ArtistTab" is looked up as "Qobuz.ArtistTab"; a null provider or a null
            // answer gives the English text.
            Func<string> T(string key, string text) => () => textProvider?.Text("Qobuz." + key, text) ?? text;
            // Argument order must match the Localisation constructor; every parameter is a
            // Func<string>, so a swap would still compile and show the wrong label.
            var localisation = new Localisation(
                T("ArtistTab", "Artists"),
                T("AlbumTab", "Albums"),
                T("PlaylistTab", "Playlists"),
                T("TrackTab", "Tracks"),
                T("MyArtists", "My artists"),
                T("MyAlbums", "My albums"),
                T("MyPlaylists", "My playlists"),
                T("MyTracks", "My tracks"),
                T("Purchased", "Purchased"),
                T("PurchasedAlbums", "Purchased albums"),
                T("PurchasedTracks", "Purchased tracks"),
                T("UserPlaylists", "Your playlists"),
                T("DiscoverTab", "Discover"),
                T("MyQobuzTab", "My Qobuz"),
                T("GenreTab", "Genres"),
                T("Favourites", "Favourites"),
                T("NewReleases", "New releases"),
                T("QobuzPlaylists", "Qobuz playlists"),
                T("MostStreamed", "Most streamed"),
                T("BestSellers", "Best sellers"),
                T("QobuzPicks", "Qobuz picks"),
                T("PressAwards", "Press awards"),
                T("Trending", "Trending"),
                T("TopAlbums", "Top albums"));
            // The locale array is ignored and each call returns this one instance.
            return locale => localisation;
        }

        /// <summary>
        /// Stores one text delegate per label and calls it on every property read, so a label is
        /// never cached and follows the provider's current text.
        /// </summary>
        private class Localisation : ILocalisation
        {
            private readonly Func<string>
                artistTab,
                albumTab,
                playlistTab,
                trackTab,
                favourites,
                myArtists,
                myAlbums,
                myPlaylists,
                myTracks,
                purchased,
                purchasedAlbums,
                purchasedTracks,
                userPlaylists,
                discoverTab,
                myQobuzTab,
                genreTab,
                newReleases,
                qobuzPlaylists,
                mostStreamed,
                bestSellers,
                qobuzPicks,
                pressAwards,
                trending,
                topAlbums;

            public Localisation(Func<string> artistTab, Func<string> albumTab,
                Func<string> playlistTab, Func<string> trackTab,
                Func<string> myArtists, Func<string> myAlbums,
                Func<string> myPlaylists, Func<string> myTracks,
                Func<string> purchased,
                Func<string> purchasedAlbums, Func<string> purchasedTracks,
                Func<string> userPlaylists,
                Func<string> discoverTab,
                Func<string> myQobuzTab,
                Func<string> genreTab,
                Func<string> favourites,
                Func<string> newReleases,
                Func<string> qobuzPlaylists,
                Func<string> mostStreamed,
                Func<string> bestSellers,
                Func<string> qobuzPicks,
                Func<string> pressAwards,
                Func<string> trending,
                Func<string> topAlbums)
            {
                this.artistTab = artistTab;
                this.albumTab = albumTab;
                this.playlistTab = playlistTab;
                this.trackTab = trackTab;
                this.myArtists = myArtists;
                this.myAlbums = myAlbums;
                this.myPlaylists = myPlaylists;
                this.myTracks = myTracks;
                this.purchasedAlbums = purchasedAlbums;
                this.purchasedTracks = purchasedTracks;
                this.userPlaylists = userPlaylists;
                this.discoverTab = discoverTab;
                this.purchased = purchased;
                this.newReleases = newReleases;
                this.qobuzPlaylists = qobuzPlaylists;
                this.mostStreamed = mostStreamed;
                this.bestSellers = bestSellers;
                this.qobuzPicks = qobuzPicks;
                this.pressAwards = pressAwards;
                this.myQobuzTab = myQobuzTab;
                this.genreTab = genreTab;
                this.favourites = favourites;
                this.trending = trending;
                this.topAlbums = topAlbums;
            }

            public string ArtistTab { get { return artistTab(); } }
            public string AlbumTab { get { return albumTab(); } }
            public string PlaylistTab { get { return playlistTab(); } }
            public string TrackTab { get { return trackTab(); } }
            /// <summary>
            /// The Favourite* properties read the my* delegates, which are fed from the MyArtists,
            /// MyAlbums, MyPlaylists and MyTracks keys.
            /// </summary>
            public string FavouriteArtists { get { return myArtists(); } }
            public string FavouriteAlbums { get { return myAlbums(); } }
            public string FavouritePlaylists { get { return myPlaylists(); } }
            public string FavouriteTracks { get { return myTracks(); } }
            public string PurchasedAlbums { get { return purchasedAlbums(); } }
            public string PurchasedTracks { get { return purchasedTracks(); } }
            public string UserPlaylists { get { return userPlaylists(); } }
            public string DiscoverTab { get { return discoverTab(); } }
            public string Purchased { get { return purchased(); } }
            public string MyQobuzTab { get { return myQobuzTab(); } }
            public string NewReleases { get { return newReleases(); } }
            public string QobuzPlaylists { get { return qobuzPlaylists(); } }
            public string MostStreamed { get { return mostStreamed(); } }
            public string BestSellers { get { return bestSellers(); } }
            public string QobuzPicks { get { return qobuzPicks(); } }
            public string PressAwards { get { return pressAwards(); } }
            public string GenreTab { get { return genreTab(); } }
            public string Favourites { get { return favourites(); } }
            public string Trending { get { return trending(); } }
            public string TopAlbums { get { return topAlbums(); } }
        }

        /// <summary>
        /// Each section class exposes a Tag that is read from the shared tag manager on every
        /// access.
        /// </summary>
        public static class GenresSection
        {
            public static ITag Tag { get { return tagManager.Browse.Genres; } }
        }

        public static class MyQobuzSection
        {
            public static ITag Tag { get { return tagManager.Browse.UserContent; } }
        }

        /// <summary>
        /// RequestPath is a public static field rather than a constant, so any code can reassign it
        /// and later readers see the new value.
        /// </summary>
        public static class NewReleasesSection
        {
            public static ITag Tag { get { return tagManager.Browse.New; } }
            public static string RequestPath = "new-releases-full";
        }

        public static class QobuzPlaylistsSection
        {
            public static ITag Tag { get { return tagManager.Browse.Playlists; } }
            public static string RequestPath = "editor-picks";
        }

        public static class MostStreamedSection
        {
            public static ITag Tag { get { return tagManager.Browse.Popular; } }
            public static string RequestPath = "most-streamed";
        }

        public static class BestSellersSection
        {
            public static ITag Tag { get { return tagManager.Browse.BestSellers; } }
            public static string RequestPath = "best-sellers";
        }

        public static class QobuzPicksSection
        {
            public static ITag Tag { get { return tagManager.Browse.EditorPicks; } }
            public static string RequestPath = "editor-picks";
        }

        public static class PressAwardsSection
        {
            public static ITag Tag { get { return tagManager.Browse.Press; } }
            public static string RequestPath = "press-awards";
        }
    }
}
