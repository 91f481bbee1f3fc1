/*
 * Builds the media datums that a browse tree shows for streaming-service tracks, albums, artists,
 * playlists and folder containers. Each Create method asks the browse-tree support to make the
 * datum under its parent, then adds tags from the service model and from the parent datum where
 * the model lacks a value. It then attaches a pin whose URI carries an encoded request URL and the
 * expected response kind. For folder containers, the parent's "root" and "level1" path values pick
 * the request through a chain of private Configure methods that fill a shared query dictionary;
 * the pin is added only if that dictionary ends up non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.Pins;
using meldaTo;
using CyreTro.Os.App.Support.Extensions;
using CyreTro.Os.App.Support.Types;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// Used for creating media tag / media value pairs specific to those required for qobuz
    /// </summary>
    internal sealed class QobuzMediaDatumFactory
    {
        #region Private members

        /// <summary>
        /// Optional logger; the constructor stores null when none is passed.
        /// </summary>
        private readonly meldaTo.ILog log;
        private readonly ITagManager tagManager;
        /// <summary>
        /// Built by the constructor and used by every pin to obtain the REST request whose URL the
        /// pin stores.
        /// </summary>
        private readonly QobuzRequestFactory requestFactory;
        private IBrowseTreeSupport browseTreeSupport;
        /// <summary>
        /// Pin mode string passed to every BuildPinUri and AddPinTags call in this class, so all
        /// pins built here share one mode.
        /// </summary>
        internal const string kPinMode = "qobuz";

        #endregion

        #region Constructor

        /// <summary>
        /// The log parameter may be omitted. The request factory is built here rather than
        /// injected.
        /// </summary>
        public QobuzMediaDatumFactory(ITagManager tagManager, IBrowseTreeSupport browseTreeSupport, meldaTo.ILog log = null)
        {
            this.log = log;
            this.tagManager = tagManager;
            this.requestFactory = new QobuzRequestFactory();

            this.browseTreeSupport = browseTreeSupport;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the same browse-tree support instance that the Create methods use to make
        /// datums.
        /// </summary>
        public IBrowseTreeSupport Support => browseTreeSupport;

        #endregion

        #region Public Methods

        /// <summary>
        /// Shortcut for the three-argument overload with includeTrackNumber set to true.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track)
        {
            return CreateTrack(parentDatum, track, true);
        }

        /// <summary>
        /// Tags a track datum from the track model, falling back to the parent datum for album
        /// title, album id, published date and artwork. It adds a streaming URI only when streaming
        /// is allowed, and a track pin keyed by the track id.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track, bool includeTrackNumber)
        {
            MediaDatum trackDatum = browseTreeSupport.CreateTrack(parentDatum, track.Id);

            // Appends the version in brackets after stripping any brackets it already has, so a
            // version of "(Live)" or "Live" both yield "Title (Live)".
            var title = string.IsNullOrEmpty(track.Version)
                ? track.Title
                : track.Title + " (" + track.Version.Trim('(', ')') + ")";

            // A null title is stored as an empty string rather than left out.
            trackDatum.AddTitleTag(title ?? string.Empty);
            trackDatum.AddDurationTag(track.Duration.ToString());
            // The codec tag is always added, with an empty value.
            trackDatum.AddCodecTag(string.Empty);
            trackDatum.AddBitDepthtag(track.MaxBitDepth);
            trackDatum.AddSampleRateTag(track.MaxSamplingRate);
            trackDatum.AddIsrcTag(track.Isrc);
            trackDatum.AddAlbumArtistFromParentDatum(parentDatum);

            // The single performer's name takes priority; the Performers text is parsed only when
            // no performer name is set.
            if (track?.Performer?.Name != null)
            {
                trackDatum.AddArtistTag(track.Performer.Name);
            }
            else if (track?.Performers != null && track.Performers.Contains("MainArtist"))
            {
                // Takes the name that comes just before the "MainArtist" role. For example, with
                // "A, Composer - B, MainArtist, Performer", the text before "MainArtist" is "A,
                // Composer - B, ", the last " - " moves the start past it to "B, ", and the part
                // before the first comma gives "B".
                var performersString = track.Performers;
                var indexOfMainArtistString = performersString.IndexOf("MainArtist");
                var performersSubstring = performersString.Substring(0, indexOfMainArtistString);

                var indexOfSeperator = performersSubstring.LastIndexOf(" - ");
                // Adds 3 to skip the length of " - "; with no separator, the name starts at the
                // beginning of the text.
                var actualIndex = indexOfSeperator != -1 ? indexOfSeperator + 3 : 0;

                var substring = performersSubstring.Substring(actualIndex, indexOfMainArtistString - actualIndex);

                var indexOfComma = substring.IndexOf(',');
                var withoutComma = substring.Substring(0, indexOfComma);

                trackDatum.AddArtistTag(withoutComma);
            }

            if (!string.IsNullOrEmpty(track?.Composer?.Name))
            {
                trackDatum.AddComposerTag(track.Composer.Name);
            }

            // Prefers the album on the track; otherwise it reads the parent container's title tag,
            // and it stores an empty string when neither exists.
            var albumTitle = track.Album?.Title ?? parentDatum?[tagManager.Container.Title]?.Value;
            trackDatum.AddTrackAlbumNameTags(albumTitle ?? string.Empty);

            // Same fallback order as the album title: the track's album id, then the parent's
            // container id, then an empty string.
            var albumId = track.Album?.Id ?? parentDatum?[tagManager.Container.Id]?.Value;
            trackDatum.AddAlbumId(albumId ?? string.Empty);

            if (track.Album?.ReleaseDateOriginal != null)
            {
                trackDatum.AddPublishedDateTagDateTag(track.Album.ReleaseDateOriginal.Value);
            }
            else
            {
                // The parent stores the published date as text. TryParse returns false for null or
                // unparseable text, and then no date tag is added.
                var parentPublishedDateTime = parentDatum?[tagManager.Audio.Published]?.Value;

                if (DateTimeOffset.TryParse(parentPublishedDateTime, out DateTimeOffset publishedDateTime))
                {
                    trackDatum.AddPublishedDateTagDateTag(publishedDateTime);
                }
            }

            // Tracks that cannot be streamed get no URI tag, only the other metadata.
            if (track.AllowStreaming)
            {
                trackDatum.AddUriTag(CreateUri("track", kVersion, track.Id));
            }

            IAlbumImageSet albumImageSet = null;

            if (track.Album?.Image != null)
            {
                albumImageSet = track.Album.Image;
            }

            // CreateArtwork returns an empty-string value when the album has no usable image,
            // which is what the check below tests.
            MediaValue trackArtwork = CreateArtwork(albumImageSet);

            if (trackArtwork.Value != string.Empty)
            {
                trackDatum.AddTrackArtworkTag(trackArtwork);
            }
            else if (parentDatum?[tagManager.Container.Artwork] != null)
            {
                trackDatum.AddTrackArtworkTag(new MediaValue(parentDatum[tagManager.Container.Artwork].Values));
            }

            // Callers pass false to leave the track number tag out.
            if (includeTrackNumber)
            {
                trackDatum.AddTrackNumberTag(track.TrackNumber.ToString());
            }

            // Either flag marks the track as Hi-Res.
            if (track.HiResPurchased || track.HiRes)
            {
                trackDatum.AddResTag("Hi-Res");
            }

            if (track.PurchasedAt != null)
            {
                trackDatum.AddPurchasedAtTag(track.PurchasedAt.Value);
            }

            if (track.FavouritedAt != null)
            {
                trackDatum.AddFavouritedAtTag(track.FavouritedAt.Value);
            }

            var pinType = EPinType.Track;
            // Track pins carry the track id directly, unlike the other datums, whose pins carry an
            // encoded request URL.
            var pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, track.Id);

            trackDatum.AddPinTags(pinType, kPinMode, pinUri, "");

            return trackDatum;
        }

        /// <summary>
        /// Tags an album datum and adds an album pin whose query points at the album-tracks
        /// request. A track count or duration of zero leaves that tag out.
        /// </summary>
        public IMediaDatum CreateAlbum(IMediaDatum parentDatum, IAlbum album)
        {
            MediaDatum albumDatum = browseTreeSupport.CreateAlbum(parentDatum, album.Id);

            albumDatum.AddContainerTitleTag(album.Title);
            albumDatum.AddContainerIdTag(album.Id ?? string.Empty);

            if (album.NumberOfTracks != 0)
            {
                albumDatum.AddTrackCountTag(album.NumberOfTracks);
            }

            if (album.Duration != 0)
            {
                albumDatum.AddDurationTag(album.Duration.ToString());
            }

            if (!string.IsNullOrEmpty(album.Genre?.Name))
            {
                albumDatum.AddAlbumGenreTag(album.Genre.Name);
            }

            // A description made only of whitespace is left out, but a non-blank one is stored
            // untrimmed.
            if (!string.IsNullOrEmpty(album.Description?.Trim()))
            {
                albumDatum.AddDescriptionTag(album.Description);
            }

            if (album.RecordLabel != null)
            {
                // Name and id are passed together, even if either is null.
                albumDatum.AddRecordLabelTags(album.RecordLabel.Name, album.RecordLabel.Id);
            }

            if (album.FavouritedAt != null)
            {
                albumDatum.AddFavouritedAtTag(album.FavouritedAt.Value);
            }

            if (album.PurchasedAt != null)
            {
                albumDatum.AddPurchasedAtTag(album.PurchasedAt.Value);
            }

            if (album.ReleaseDateOriginal.HasValue)
            {
                albumDatum.AddPublishedDateTagDateTag(album.ReleaseDateOriginal.Value);
            }

            // The title is also set as the container title above; this sets the album-title tag.
            albumDatum.AddAlbumTitleTag(album.Title);

            if (album.Artist != null)
            {
                albumDatum.AddAlbumArtistNameTag(album.Artist.Name);
            }

            IAlbumImageSet albumImages = null;

            if (album.Image != null)
            {
                albumImages = album.Image;
            }

            MediaValue containerArtwork = CreateArtwork(albumImages);

            // The artwork tag is added only when at least one non-empty image URI exists.
            if (containerArtwork.Value != string.Empty)
            {
                albumDatum.AddContainerArtworkTag(containerArtwork);
            }

            albumDatum.AddBitDepthtag(album.MaximumBitDepth);
            albumDatum.AddSampleRateTag(album.MaximumSamplingRate);
            albumDatum.AddSampleRateTag(album.MaximumSamplingRate);

            if (album.HiResPurchased || album.HiRes)
            {
                albumDatum.AddResTag("Hi-Res");
            }

            var tracksType = EPinType.Album;

            // Builds the album-tracks request and stores its URL-encoded form as the pin's "path",
            // with a Tracks response type, so opening the pin fetches the album's tracks.
            var tracksWithMetadataRequest = requestFactory.GetAlbumTracks(album.Id);
            var tracksWithMetadatapath = PinHelpers.EncodeUrl(RestApi.BuildUrl(tracksWithMetadataRequest));

            var tracksWithMetadataQuery = new Dictionary<string, string>
            {
                { "path", tracksWithMetadatapath },
                { "response", EPinResponseType.Tracks.ToResponseTypeString() }
            };

            var tracksWithMetadataPinUri = PinHelpers.BuildPinUri(kPinMode, tracksType, tracksWithMetadataQuery);

            albumDatum.AddPinTags(tracksType, kPinMode, tracksWithMetadataPinUri, "");

            return albumDatum;
        }

        /// <summary>
        /// Tags an artist datum with its name as both container title and artist tag, then adds
        /// artwork and an artist pin that points at the artist-albums request.
        /// </summary>
        public IMediaDatum CreateArtist(IMediaDatum parentDatum, IArtist artist)
        {
            MediaDatum artistDatum = browseTreeSupport.CreateArtist(parentDatum, artist.Id);

            artistDatum.AddContainerTitleTag(artist.Name);
            artistDatum.AddArtistTag(artist.Name);

            IArtistImageSet artistImages = null;

            if (artist.Image != null)
            {
                artistImages = artist.Image;
            }

            // The image set is added first; when a picture is also set, it is added after it.
            MediaValue containerArtwork = CreateArtwork(artistImages);

            if (containerArtwork.Value != string.Empty)
            {
                artistDatum.AddContainerArtworkTag(containerArtwork);
            }

            if (artist.Picture != null)
            {
                artistDatum.AddContainerArtworkTag(artist.Picture);
            }

            if (artist.Picture != null)
            {
                artistDatum.Add(tagManager.Container.Artwork, artist.Picture);
            }

            if (artist.FavouritedAt != null)
            {
                artistDatum.AddFavouritedAtTag(artist.FavouritedAt.Value);
            }

            var artistsType = EPinType.Artist;

            // uint.Parse throws when the artist id is not an unsigned integer, so this method
            // needs numeric ids.
            var artistsWithAlbumMetadataRequest = requestFactory.GetArtistAlbums(uint.Parse(artist.Id));
            var artistsWithAlbumMetadataPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(artistsWithAlbumMetadataRequest));

            // The pin expects an Albums response, matching the artist-albums request.
            var artistsWithAlbumMetadataQuery = new Dictionary<string, string>
            {
                { "path", artistsWithAlbumMetadataPath },
                { "response", EPinResponseType.Albums.ToResponseTypeString() }
            };

            var artistsWithAlbumMetadataPinUri = PinHelpers.BuildPinUri(kPinMode, artistsType, artistsWithAlbumMetadataQuery);

            artistDatum.AddPinTags(artistsType, kPinMode, artistsWithAlbumMetadataPinUri, "");

            return artistDatum;
        }

        /// <summary>
        /// Tags a playlist datum and adds a playlist pin that points at the playlist-tracks
        /// request. Numeric ids are turned into strings for both the datum and the request.
        /// </summary>
        public IMediaDatum CreatePlaylist(IMediaDatum parentDatum, IPlaylist playlist)
        {
            MediaDatum playlistDatum = browseTreeSupport.CreatePlaylist(parentDatum, playlist.Id.ToString(), null, true);

            if (playlist.NumberOfTracks != 0)
            {
                playlistDatum.AddTrackCountTag(playlist.NumberOfTracks);
            }

            if (playlist.Duration != 0)
            {
                playlistDatum.AddPlaylistDurationTag(playlist.Duration);
            }

            playlistDatum.AddPlaylistTitleTag(playlist.Name ?? string.Empty);
            // A null name or description is stored as an empty string.
            playlistDatum.AddDescriptionTag(playlist.Description ?? string.Empty);
            playlistDatum.AddPlaylistCreatedAtTag(playlist.CreatedAt);
            playlistDatum.AddPlaylistModifiedAtTag(playlist.UpdatedAt);
            // Featured playlists are tagged as staff picks; all others are tagged as user
            // playlists.
            playlistDatum.AddPlaylistTypeTag(playlist.IsFeatured ? PlaylistType.StaffPicks : PlaylistType.UserPlaylist);

            var playlistImages = new List<string>();

            // Picks one image by priority: header images, then the 300 list, then the 150 list,
            // then the general list. Only the first entry of the first non-empty list is used.
            var hasHeaderImages =
                playlist.PlaylistHeaderImages != null && playlist.PlaylistHeaderImages.Any();

            if (hasHeaderImages)
            {
                playlistImages.Add(playlist.PlaylistHeaderImages[0]);
            }
            else if (playlist.Images300 != null && playlist.Images300.Count() > 0)
            {
                playlistImages.Add(playlist.Images300[0]);
            }
            else if (playlist.Images150 != null && playlist.Images150.Count() > 0)
            {
                playlistImages.Add(playlist.Images150[0]);
            }
            else if (playlist.Images != null && playlist.Images.Count() > 0)
            {
                playlistImages.Add(playlist.Images[0]);
            }

            if (playlistImages.Count() > 0)
            {
                playlistDatum.AddContainerArtworkTag(new MediaValue(playlistImages));
            }

            var playlistType = EPinType.Playlist;

            var playlistRequest = requestFactory.GetPlaylistTracks(playlist.Id.ToString());
            var playlistpath = PinHelpers.EncodeUrl(RestApi.BuildUrl(playlistRequest));

            var playlistQuery = new Dictionary<string, string>
            {
                { "path", playlistpath },
                { "response", EPinResponseType.Tracks.ToResponseTypeString() }
            };

            var playlistPinUri = PinHelpers.BuildPinUri(kPinMode, playlistType, playlistQuery);

            playlistDatum.AddPinTags(playlistType, kPinMode, playlistPinUri, "");

            return playlistDatum;
        }

        /// <summary>
        /// Makes a folder datum for a browse path. It sets the title, adds artwork only when the
        /// artwork string is non-empty, and then tries to add a folder pin. The optional level1
        /// overrides the value that would otherwise be read from the parent.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum parentDatum, string pathKey, string pathValue, string title, string artwork, ITag[] type, string level1 = null)
        {
            MediaDatum containerDatum = browseTreeSupport.CreateContainer(parentDatum, pathKey, pathValue, type);

            containerDatum.AddContainerTitleTag(title);

            if (!string.IsNullOrEmpty(artwork))
                containerDatum.AddContainerArtworkTag(artwork);

            ConfigureContainerPins(parentDatum, containerDatum, pathValue, title, type, level1);

            return containerDatum;
        }

        #endregion

        #region Configure Container Pins

        /// <summary>
        /// Picks the pin request from the browse root found in the parent's path and the level1
        /// value. Without a parent or a level1 value, no pin is added.
        /// </summary>
        private void ConfigureContainerPins(IMediaDatum parentDatum, MediaDatum mediaDatum, string pathValue, string title, ITag[] type, string level1)
        {
            var pinQuery = new Dictionary<string, string>();

            var pinType = EPinType.Folder;

            if (parentDatum == null)
            {
                return;
            }

            // The explicit level1 argument takes priority; the parent is searched for one only
            // when it is null.
            var level0 = browseTreeSupport.Search(parentDatum, "root");
            level1 = level1 ?? browseTreeSupport.Search(parentDatum, "level1");

            if (level1 == null)
            {
                return;
            }

            // Enum.Parse throws ArgumentException for a root name that is not an EQobuzBrowseRoot
            // member, and ArgumentNullException when the search returned null.
            var rootContext = (EQobuzBrowseRoot)Enum.Parse(typeof(EQobuzBrowseRoot), level0);

            switch (rootContext)
            {
                case EQobuzBrowseRoot.featured:
                    ConfigureFeaturedPins(pinQuery, pathValue, type);
                    break;
                case EQobuzBrowseRoot.genres:
                    ConfigureGenrePins(pinQuery, pathValue, level1, type);
                    break;
                case EQobuzBrowseRoot.myQobuz:
                    ConfigureMyQobuzPins(pinQuery, level1, pathValue);
                    break;
                default:
                    throw new ArgumentException("Unrecognised Qobuz browse root");

            }

            // Each branch fills the query only when it has a request for this path; an empty query
            // leaves the datum without a pin.
            AddContainerPinTitle(parentDatum, mediaDatum, title, pinType, pinQuery);
        }

        /// <summary>
        /// Adds the folder pin only when a Configure method filled the query. The pin title takes
        /// the form "Qobuz ~ &lt;parent title&gt; (&lt;title&gt;)", or "Qobuz ~ &lt;title&gt;" when
        /// the parent has no title, with FirstCharToUpper applied to each part.
        /// </summary>
        private void AddContainerPinTitle(IMediaDatum parentDatum, MediaDatum mediaDatum, string title, EPinType pinType, Dictionary<string,string> pinQuery)
        {
            if (pinQuery.Any())
            {
                var containerTitle = parentDatum?[tagManager.Container.Title]?.Value;

                var pinTitle = containerTitle == null ?
                    $"Qobuz ~ {title.FirstCharToUpper()}"
                    :
                    $"Qobuz ~ {containerTitle.FirstCharToUpper()} ({title.FirstCharToUpper()})";

                mediaDatum.AddPinTags(pinType, kPinMode, PinHelpers.BuildPinUri(kPinMode, pinType, pinQuery), pinTitle);
            }
        }

        /// <summary>
        /// The four chart paths each map to a featured-albums request of the same name with an
        /// Albums response.
        /// </summary>
        private void ConfigureFeaturedPins(Dictionary<string, string> pinQuery, string pathValue, ITag[] type)
        {
            switch (pathValue)
            {
                case "new-releases-full":
                case "most-streamed":
                case "best-sellers":
                case "press-awards":
                    {
                        var pinRequest = requestFactory.GetFeaturedAlbums(pathValue);
                        AddPinQueryParameters(pinQuery, pinRequest, EPinResponseType.Albums);
                        break;
                    }
                case "editor-picks":
                    {
                        // Editor picks are pinned only for containers typed as albums; other types
                        // leave the query empty, so they get no pin.
                        if (!type.Contains(tagManager.Audio.Album))
                        {
                            break;
                        }

                        var pinRequest = requestFactory.GetFeaturedAlbums(pathValue);

                        var pinResponseType = type.Contains(tagManager.Audio.Album) ?
                                                    EPinResponseType.Albums
                                                    :
                                                    EPinResponseType.Tracks;

                        AddPinQueryParameters(pinQuery, pinRequest, pinResponseType);
                        break;
                    }
                default:
                    Do.Assert(false, "Invalid level1 key...");
                    break;
            }
        }

        /// <summary>
        /// Maps a genre sub-path to a genre-scoped request. The fixed path names are tested before
        /// the artists test, so "trending" under an artists-typed container still gets the trending
        /// request.
        /// </summary>
        private void ConfigureGenrePins(Dictionary<string, string> pinQuery, string pathValue, string genre, ITag[] type)
        {
            if (type == null || type.Count() == 0)
            {
                Do.Assert(false, "Must have a type tag");
            }

            IRestRequest pinRequest = null;
            // Albums is the default response; only the artists branch changes it.
            var pinResponseType = EPinResponseType.Albums;

            if (pathValue == "new-releases-full")
            {
                pinRequest = requestFactory.GetNewReleasesByGenre(genre);
            }
            else if (pathValue == "trending")
            {
                pinRequest = requestFactory.GetTrendingByGenre(genre);
            }
            else if (pathValue == "playlists")
            {
                // Pin not currently supported
            }
            else if (pathValue == "press-awards")
            {
                pinRequest = requestFactory.GetPressAwardsByGenre(genre);
            }
            else if (type.Contains(tagManager.Browse.Artists) || pathValue == EDatumType.Artist.ToString())
            {
                pinRequest = requestFactory.GetFeaturedArtistsByGenre(genre);
                pinResponseType = EPinResponseType.Artists;
            }
            else if (pathValue == "top-albums")
            {
                pinRequest = requestFactory.GetTopAlbumsByGenre(genre);
            }
            else
            {
                Do.Assert(false, "Invalid type tag");
            }
            // Guards the paths that chose no request, so the query stays empty.
            if (pinRequest != null)
            {
                AddPinQueryParameters(pinQuery, pinRequest, pinResponseType);
            }
        }

        /// <summary>
        /// Under the user's own area, level1 picks favourites or purchases. Playlists leave the
        /// query empty, so they get no pin.
        /// </summary>
        private void ConfigureMyQobuzPins(Dictionary<string, string> pinQuery, string level1, string pathValue)
        {
            switch (level1)
            {
                case "favourites":
                    {
                        ConfigureFavouritePins(pinQuery, pathValue);

                        break;
                    }
                case "purchased":
                    {
                        ConfigurePurchasedPins(pinQuery, pathValue);

                        break;
                    }
                case "playlist":
                    {
                        //currently unable to be pinned
                        break;
                    }
                default:
                    Do.Assert(false, "Invalid level2 myQobuz key");
                    break;
            }
        }

        /// <summary>
        /// Album and Track favourites each get their own request; Artist, or any other path value,
        /// leaves the query empty.
        /// </summary>
        private void ConfigureFavouritePins(Dictionary<string, string> pinQuery, string pathValue)
        {
            switch (pathValue)
            {
                case "Album":
                    {
                        var pinRequest = requestFactory.GetFavouriteAlbums();
                        var pinResponseType = EPinResponseType.Albums;
                        AddPinQueryParameters(pinQuery, pinRequest, pinResponseType);
                        break;
                    }
                case "Artist":
                    {
                        // Pin for this is currently not supported
                        break;
                    }
                case "Track":
                    {
                        var pinRequest = requestFactory.GetFavouriteTracks();
                        var pinResponseType = EPinResponseType.Tracks;
                        AddPinQueryParameters(pinQuery, pinRequest, pinResponseType);
                        break;
                    }
            }
        }

        /// <summary>
        /// Albums and tracks use the same purchases request and differ only in response type. Any
        /// path value other than "Album" is treated as tracks.
        /// </summary>
        private void ConfigurePurchasedPins(Dictionary<string, string> pinQuery, string pathValue)
        {
            var isAlbum = pathValue == "Album";

            var pinRequest = requestFactory.GetUserPurchases();
            var pinResponseType = isAlbum ? EPinResponseType.Albums : EPinResponseType.Tracks;

            AddPinQueryParameters(pinQuery, pinRequest, pinResponseType);
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so this must run at most once per query. Each
        /// Configure path calls it at most once.
        /// </summary>
        private static void AddPinQueryParameters(Dictionary<string, string> pinQuery, IRestRequest pinRequest, EPinResponseType pinResponseType)
        {
            string path = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinRequest));
            pinQuery.Add("path", path);
            pinQuery.Add("response", pinResponseType.ToResponseTypeString());
        }

        #endregion

        private string CreateUri(string type, string version, string id)
        {
            return string.Format("qobuz://{0}?version={1}&trackId={2}", type, version, id);
        }

        static private string kVersion = "2";

        /// <summary>
        /// Drops null and empty image URIs. When none remain, or the set is null, it returns a
        /// value holding an empty string, which callers test before adding an artwork tag.
        /// </summary>
        private MediaValue CreateArtwork(IImageSet imageSet)
        {
            var imageUris = imageSet?.Images.Where(img => !string.IsNullOrEmpty(img));

            if (imageUris?.Count() > 0)
            {
                return new MediaValue(imageUris);
            }

            return new MediaValue(string.Empty);
        }
    }
}
