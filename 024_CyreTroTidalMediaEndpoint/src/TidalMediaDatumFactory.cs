/*
 * Turns catalogue items (tracks, albums, artists, playlists) and browse folders into tagged media
 * datums for the browse tree. Each datum is created through IBrowseTreeSupport and then filled
 * with values keyed by ITagManager tags. Besides display metadata, every item datum gets pin tags:
 * a mode, a type and a pin URI built with the session token. For albums, artists, playlists and
 * some containers, the pin URI also carries an encoded API request path saying what to fetch when
 * the pin is opened. The token and base URI are read from the session options once at
 * construction, while HighestSoundQuality and the user id delegate are read on each create call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;
using CyreTro.Os.App.Support.Types;
using CyreTro.Os.App.Pins;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Stateless apart from the read-only dependencies and HighestSoundQuality, so one instance can
    /// build any number of datums under different parents.
    /// </summary>
    class TidalMediaDatumFactory
    {
        /// <summary>
        /// Written into every Pins.Mode tag and passed as the first argument of every BuildPinUriV2
        /// call, so pins made here all share one mode.
        /// </summary>
        internal const string kPinMode = "tidal";
        /// <summary>
        /// Session token copied from the options; it ends up in every pin URI and in the track
        /// playlist URI, so datums carry the token that was current when the factory was built.
        /// </summary>
        private readonly string tokenId;

        private readonly ITagManager tagManager;
        /// <summary>
        /// Invoked only while building favourites containers, at that moment, so the user id in use
        /// then is taken rather than one fixed at construction.
        /// </summary>
        private readonly Func<string> userIdFunc;

        /// <summary>
        /// Requests from this factory are never sent here; they are only turned into URLs and
        /// encoded into the pin "path" parameter.
        /// </summary>
        private readonly TidalRequestFactory requestFactory;
        private readonly IBrowseTreeSupport browseTreeSupport;

        public TidalMediaDatumFactory(ITagManager tagManager, IBrowseTreeSupport browseTreeSupport, TidalSessionOptions options, Func<string> userIdFunc)
        {
            this.tagManager = tagManager;
            this.userIdFunc = userIdFunc;
            this.browseTreeSupport = browseTreeSupport;
            tokenId = options.TokenId;
            requestFactory = new TidalRequestFactory(options.BaseUri);
            // Default for the Weight tag; callers may overwrite it, and only datums created
            // afterwards see the new value.
            HighestSoundQuality = "LOSSLESS";
        }

        public IBrowseTreeSupport Support
        {
            get
            {
                return browseTreeSupport;
            }
        }

        /// <summary>
        /// Written as the Weight tag on tracks, albums and playlists; artists and containers do not
        /// get it.
        /// </summary>
        public string HighestSoundQuality { get; set; }

        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track)
        {
            // Default overload: track and disc numbers are included.
            return CreateTrack(parentDatum, track, true);
        }

        public IMediaDatum CreateTrack(IMediaDatum parentDatum, ITrack track, bool includeTrackNumber)
        {
            // The datum key is the numeric track id as a decimal string.
            var datum = browseTreeSupport.CreateTrack(parentDatum, track.Id.ToString());

            datum.Add(tagManager.Audio.Title, track.Title);
            datum.Add(tagManager.Audio.Artist, track.ArtistName);
            // Album artist comes from the parent datum, not the track, so a track built with a
            // null or unrelated parent gets whatever that extension finds there.
            datum.AddAlbumArtistFromParentDatum(parentDatum);
            datum.Add(tagManager.Audio.Album, track.AlbumName);
            // The album name is stored under both Album and AlbumTitle.
            datum.Add(tagManager.Audio.AlbumTitle, track.AlbumName);
            // Both flags must hold; otherwise the datum has no Audio.Uri tag at all.
            if (track.AllowStreaming && track.StreamReady)
            {
                // this uri is only used as a playlist descriminator; must be unique
                datum.Add(tagManager.Audio.Uri, CreateUri(track.Id, tokenId));
            }
            // Artwork order is full size, then Medium, then Low.
            datum.Add(tagManager.Audio.Artwork, new MediaValue(new[] { track.ArtworkUri(), track.ArtworkUri(EArtworkResolution.Medium), track.ArtworkUri(EArtworkResolution.Low) }));
            datum.Add(tagManager.Audio.Duration, track.Duration.ToString());
            datum.Add(tagManager.Audio.Description, track.Description);

            // Stays "Unavailable" when the start date is null, empty, unparseable, or parses to
            // DateTime.MinValue.
            string availability = "Unavailable";
            var parsedStreamStartDate = DateTime.MinValue;
            if (DateTime.TryParse(track.StreamStartDate, out parsedStreamStartDate))
            {
                if (parsedStreamStartDate != DateTime.MinValue)
                {
                    if (track.PremiumStreamingOnly)
                    {
                        // The "H:mm MMM dd, yyyy" format gives a 24-hour time without a leading
                        // zero on the hour, then month abbreviation, two-digit day and four-digit
                        // year, using the current culture.
                        availability = string.Format("Available for premium streaming from {0}", parsedStreamStartDate.ToString("H:mm MMM dd, yyyy"));
                    }
                    else
                    {
                        availability = string.Format("Available from {0}", parsedStreamStartDate.ToString("H:mm MMM dd, yyyy"));
                    }

                    // The suffix is added on top of either message, so a parsed date on a track
                    // that is not stream-ready reads "Available from … [Not Ready]".
                    if(!track.StreamReady)
                    {
                        availability += " [Not Ready]";
                    }
                }
            }

            datum.Add(tagManager.Audio.Availability, availability);

            datum.Add(tagManager.Audio.Codec, string.Empty); // currently unknown
            // When false, neither Track nor Disc is written.
            if (includeTrackNumber)
            {
                datum.Add(tagManager.Audio.Track, track.TrackNumber.ToString());
                // A volume number of 0 is treated as "no disc"; any other value, including 1, is
                // written as the Disc tag.
                if (track.VolumeNumber != 0)
                {
                    datum.Add(tagManager.Audio.Disc, track.VolumeNumber.ToString());
                }
            }
            datum.Add(tagManager.Audio.Weight, HighestSoundQuality);
            if (track.FavouritedAt != null)
            {
                datum.AddFavouritedAtTag(track.FavouritedAt.Value);
            }
            var type = EPinType.Track;
            // Track pins carry the track id directly and no request path, unlike album, artist and
            // playlist pins.
            var uri = PinHelpers.BuildPinUriV2(kPinMode, type, track.Id.ToString(), tokenId);
            datum.Add(tagManager.Pins.Uri, uri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, type.ToTypeString());

            return datum;
        }

        public IMediaDatum CreateAlbum(IMediaDatum parentDatum, IAlbum album)
        {
            // An empty artistId means the compilation check below never applies, so the album's
            // own Type is kept.
            return CreateAlbum(parentDatum, album, string.Empty);
        }

        public IMediaDatum CreateAlbum(IMediaDatum parentDatum, IAlbum album, string artistId)
        {
            var datum = browseTreeSupport.CreateAlbum(parentDatum, album.Id.ToString());
            datum.Add(tagManager.Container.Title, album.Title);
            // Zero counts and durations are left out rather than written as "0".
            if (album.NumberOfTracks != 0)
            {
                datum.Add(tagManager.Audio.Tracks, album.NumberOfTracks.ToString());
            }
            if (album.Duration != 0)
            {
                datum.Add(tagManager.Audio.Duration, album.Duration.ToString());
            }
            if (album.NumberOfVolumes != 0)
            {
                datum.Add(tagManager.Audio.AlbumDiscs, album.NumberOfVolumes.ToString());
            }
            // A null release date or DateTime.MinValue leaves out both the year and the
            // published-date tag.
            if (album.ReleaseDate != null && album.ReleaseDate.Value != DateTime.MinValue)
            {
                datum.Add(tagManager.Audio.AlbumYear, album.ReleaseDate.Value.Year.ToString());
                datum.AddPublishedDateTagDateTag(album.ReleaseDate.Value);
            }

            var albumType = album.Type;
            // Example: artistId "5" with album.ArtistId 7 gives "COMPILATION"; artistId "7" or ""
            // keeps album.Type.
            if (!string.IsNullOrEmpty(artistId) && artistId != album.ArtistId.ToString())
            {
                // kind response doesn't distinguish between 'ALBUM' and 'COLLECTION', but album artist != requested artist 
                // - so I think we can call it a 'COMPILATION'
                albumType = "COMPILATION";
            }

            if (!string.IsNullOrEmpty(album.Genre))
            {
                datum.Add(tagManager.Audio.AlbumGenre, album.Genre);
            }

            datum.Add(tagManager.Audio.Type, albumType);
            datum.Add(tagManager.Audio.AlbumTitle, album.Title);
            datum.Add(tagManager.Audio.AlbumArtistName, album.ArtistName);
            // Album artwork goes under the container artwork tag, in the same full, Medium, Low
            // order as tracks.
            datum.Add(tagManager.Container.Artwork, new MediaValue(new[] { album.ArtworkUri(), album.ArtworkUri(EArtworkResolution.Medium), album.ArtworkUri(EArtworkResolution.Low) }));
            datum.Add(tagManager.Audio.Weight, HighestSoundQuality);
            if (album.FavouritedAt != null)
            {
                datum.AddFavouritedAtTag(album.FavouritedAt.Value);
            }
            var type = EPinType.Album;
            var requestParams = new Dictionary<string, string>();
            // The album pin, when opened, fetches the album's track list; the URL is built,
            // encoded and stored as "path" with a Tracks response type.
            var pinApiRequest = requestFactory.GetAlbumTracks(album.Id);
            var encodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinApiRequest));
            requestParams.Add("path", encodedPath);
            requestParams.Add("response", EPinResponseType.Tracks.ToResponseTypeString());
            var uri = PinHelpers.BuildPinUriV2(kPinMode, type, tokenId, requestParams);
            datum.Add(tagManager.Pins.Uri, uri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, type.ToTypeString());

            return datum;
        }

        public IMediaDatum CreateArtist(IMediaDatum parentDatum, IArtist artist)
        {
            var datum = browseTreeSupport.CreateArtist(parentDatum, artist.Id.ToString());
            datum.Add(tagManager.Container.Title, artist.Name);
            datum.Add(tagManager.Audio.Artist, artist.Name);
            // Artists without artwork get no artwork tag, rather than three URIs.
            if (artist.HasArtwork)
            {
                var values = new MediaValue(new[] { artist.ArtworkUri(), artist.ArtworkUri(EArtworkResolution.Medium), artist.ArtworkUri(EArtworkResolution.Low) });
                datum.Add(tagManager.Container.Artwork, values);
            }
            if (artist.FavouritedAt != null)
            {
                datum.AddFavouritedAtTag(artist.FavouritedAt.Value);
            }
            var type = EPinType.Artist;
            var requestParams = new Dictionary<string, string>();
            // Artist pins fetch the artist's albums filtered to EAlbumTypeFilter.ALBUMS, and the
            // response is read as Albums.
            var pinApiRequest = requestFactory.GetArtistAlbums(artist.Id, EAlbumTypeFilter.ALBUMS);
            var encodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinApiRequest));
            requestParams.Add("path", encodedPath);
            requestParams.Add("response", EPinResponseType.Albums.ToResponseTypeString());
            var uri = PinHelpers.BuildPinUriV2(kPinMode, type, tokenId, requestParams);
            datum.Add(tagManager.Pins.Uri, uri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, type.ToTypeString());
            return datum;
        }

        public IMediaDatum CreatePlaylist(IMediaDatum parentDatum, IPlaylist playlist)
        {
            // Playlists are keyed by Uuid (a string), not a numeric id as the other items are.
            var datum = browseTreeSupport.CreatePlaylist(parentDatum, playlist.Uuid, null, true);
            if (playlist.NumberOfTracks != 0)
            {
                datum.Add(tagManager.Audio.Tracks, playlist.NumberOfTracks.ToString());
            }
            if (playlist.Duration != 0)
            {
                datum.Add(tagManager.Playlist.Duration, playlist.Duration.ToString());
            }
            datum.Add(tagManager.Playlist.Title, playlist.Title);
            datum.Add(tagManager.Audio.Description, playlist.Description);
            // Only an exact, case-sensitive "USER" maps to UserPlaylist; any other value,
            // including null, becomes StaffPicks.
            datum.AddPlaylistTypeTag(playlist.Type == "USER" ? PlaylistType.UserPlaylist : PlaylistType.StaffPicks);
            if (playlist.HasArtwork)
            {
                // Playlists get only the Medium and Low artwork sizes, not the full-size one.
                datum.Add(tagManager.Container.Artwork, new MediaValue(new[] { playlist.ArtworkUri(EArtworkResolution.Medium), playlist.ArtworkUri(EArtworkResolution.Low) }));
            }
            datum.Add(tagManager.Audio.Weight, HighestSoundQuality);
            if (playlist.FavouritedAt != null)
            {
                datum.AddFavouritedAtTag(playlist.FavouritedAt.Value);
            }
            if (playlist.Created != null)
            {
                datum.AddPlaylistCreatedAtTag(playlist.Created.Value);
            }
            if (playlist.LastUpdated != null)
            {
                datum.AddPlaylistModifiedAtTag(playlist.LastUpdated.Value);
            }
            var type = EPinType.Playlist;
            var requestParams = new Dictionary<string, string>();
            // The playlist pin fetches the playlist's tracks by Uuid, read as a Tracks response.
            var pinApiRequest = requestFactory.GetPlaylistTracks(playlist.Uuid);
            var encodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinApiRequest));
            requestParams.Add("path", encodedPath);
            requestParams.Add("response", EPinResponseType.Tracks.ToResponseTypeString());
            var uri = PinHelpers.BuildPinUriV2(kPinMode, type, tokenId, requestParams);
            datum.Add(tagManager.Pins.Uri, uri);
            datum.Add(tagManager.Pins.Mode, kPinMode);
            datum.Add(tagManager.Pins.Type, type.ToTypeString());
            return datum;
        }

        public IMediaDatum CreateContainer(IMediaDatum parentDatum, string pathKey, string pathValue, string title, string artwork, params ITag[] tags)
        {
            // Extra tags are handed straight to CreateContainer; title and optional artwork are
            // added afterwards.
            var datum = browseTreeSupport.CreateContainer(parentDatum, pathKey, pathValue, tags);
            datum.Add(tagManager.Container.Title, title);
            if (!string.IsNullOrEmpty(artwork))
            {
                datum.Add(tagManager.Container.Artwork, artwork);
            }

            // Top-level containers (no parent) return here without any pin tags, since the root
            // and level1 lookups below need a parent.
            if (parentDatum == null)
            {
                return datum;
            }

            //handle pins
            var mode = EPinType.Folder;

            var requestParams = new Dictionary<string, string>();
            // root and level1 are looked up on the parent chain; root must name an
            // ETidalBrowseRoot member, while level1 may be null.
            var root = browseTreeSupport.Search(parentDatum, "root");
            var level1 = browseTreeSupport.Search(parentDatum, "level1");
            // Enum.Parse is case-sensitive and throws when root is null or not a member name, so
            // every container with a parent must sit under a recognised root.
            switch ((ETidalBrowseRoot)Enum.Parse(typeof(ETidalBrowseRoot), root))
            {
                // Moods containers add no request parameters, so they end up without pin tags.
                case ETidalBrowseRoot.moods:
                    break;
                case ETidalBrowseRoot.genres:
                    mode = EPinType.Genre;
                    // With no level1 the container is the genre itself; pathValue is used as the
                    // genre key and the response type is the literal "Container".
                    if (level1 == null)
                    {
                        var pinApiRequest = requestFactory.GetBrowseRootContainer(root, pathValue);
                        var encodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinApiRequest));
                        requestParams.Add("path", encodedPath);
                        requestParams.Add("response", "Container");
                    }
                    else
                    {
                        // Below a genre, pathValue must name an EDatumType. Tracks is the default,
                        // Container switches to albums, and Album leaves the parameters empty.
                        var type = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);
                        var pinApiRequest = requestFactory.GetBrowseRootTracks(root, level1);
                        var responseKey = EPinResponseType.Tracks;
                        if (type == EDatumType.Container)
                        {
                            pinApiRequest = requestFactory.GetBrowseRootAlbums(root, level1);
                            responseKey = EPinResponseType.Albums;
                        }
                        else if (type == EDatumType.Album)
                        {
                            // This break leaves the whole switch with requestParams still empty,
                            // so an Album-typed container gets no pin tags.
                            break;
                        }
                        var encodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinApiRequest));
                        requestParams.Add("path", encodedPath);
                        requestParams.Add("response", responseKey.ToResponseTypeString());
                    }
                    break;
                case ETidalBrowseRoot.featured:
                    // Featured and rising containers only get a pin below level1; the featured
                    // root folder itself has none.
                    mode = EPinType.Folder;
                    if (level1 != null)
                    {
                        var type = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);
                        var pinApiRequest = requestFactory.GetBrowseRootTracks(root, level1);
                        var responseKey = EPinResponseType.Tracks;
                        if (type == EDatumType.Container)
                        {
                            pinApiRequest = requestFactory.GetBrowseRootAlbums(root, level1);
                            responseKey = EPinResponseType.Albums;
                        }
                        else if (type == EDatumType.Album)
                        {
                            break;
                        }
                        else if (type == EDatumType.Artist)
                        {
                            // An Artist-typed featured container fetches artists, yet its response
                            // is recorded as Albums.
                            pinApiRequest = requestFactory.GetBrowseRootArtists(root, level1);
                            responseKey = EPinResponseType.Albums;
                        }
                        var encodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinApiRequest));
                        requestParams.Add("path", encodedPath);
                        requestParams.Add("response", responseKey.ToResponseTypeString());
                    }
                    break;
                case ETidalBrowseRoot.rising:
                    mode = EPinType.Folder;
                    if (level1 != null)
                    {
                        // Same mapping as the genre sub-level (without the Artist branch), but the
                        // pin type stays Folder.
                        var type = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);
                        var pinApiRequest = requestFactory.GetBrowseRootTracks(root, level1);
                        var responseKey = EPinResponseType.Tracks;
                        if (type == EDatumType.Container)
                        {
                            pinApiRequest = requestFactory.GetBrowseRootAlbums(root, level1);
                            responseKey = EPinResponseType.Albums;
                        }
                        else if (type == EDatumType.Album)
                        {
                            break;
                        }
                        var encodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(pinApiRequest));
                        requestParams.Add("path", encodedPath);
                        requestParams.Add("response", responseKey.ToResponseTypeString());
                    }
                    break;
                case ETidalBrowseRoot.favourites:
                    mode = EPinType.Folder;
                    // Favourites do not check level1; pathValue must name an EDatumType at any
                    // depth or Enum.Parse throws.
                    var favouritesType = (EDatumType)Enum.Parse(typeof(EDatumType), pathValue);
                    // userIdFunc is called here and again in the Container or Artist branch, so it
                    // may run twice per container.
                    var favouritesPinApiRequest = requestFactory.GetFavouriteTracks(userIdFunc());
                    var favouritesResponseKey = EPinResponseType.Tracks;
                    if (favouritesType == EDatumType.Container)
                    {
                        favouritesPinApiRequest = requestFactory.GetFavouriteAlbums(userIdFunc());
                        favouritesResponseKey = EPinResponseType.Albums;
                    }
                    else if (favouritesType == EDatumType.Album)
                    {
                        // Album-typed favourites leave the switch with no parameters, and
                        // therefore get no pin.
                        break;
                    }
                    else if (favouritesType == EDatumType.Artist)
                    {
                        favouritesPinApiRequest = requestFactory.GetFavouriteArtists(userIdFunc());
                        favouritesResponseKey = EPinResponseType.Albums;
                    }
                    var favEncodedPath = PinHelpers.EncodeUrl(RestApi.BuildUrl(favouritesPinApiRequest));
                    requestParams.Add("path", favEncodedPath);
                    requestParams.Add("response", favouritesResponseKey.ToResponseTypeString());
                    break;
            }
            // Pin tags are written only when a case above filled the "path" and "response"
            // parameters.
            if (requestParams.Any())
            {
                // The ?. yields null when the parent has no title tag, which picks the shorter pin
                // title.
                var parentTitle = parentDatum[tagManager.Container.Title]?.Value;
                // Example: parent title "Genres" and title "Pop" give "Tidal ~ Genres (Pop)"; with
                // no parent title, "Tidal ~ Pop".
                var pinTitle = parentTitle == null ? string.Format("Tidal ~ {0}", title) : string.Format("Tidal ~ {0} ({1})", parentTitle, title);
                var uri = PinHelpers.BuildPinUriV2(kPinMode, mode, tokenId, requestParams);
                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, mode.ToTypeString());
                datum.Add(tagManager.Pins.Uri, uri);
                datum.Add(tagManager.Pins.Title, pinTitle);
            }
            return datum;
        }

        private static string CreateUri(uint id, string tokenId)
        {
            return string.Format("tidal://track?version=2&trackId={0}&token={1}", id, tokenId);
        }
    }
}
