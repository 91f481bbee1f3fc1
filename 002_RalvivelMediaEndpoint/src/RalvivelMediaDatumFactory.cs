/*
 * Turns Ralvivel browse objects into media datums for the browse tree. CreateContainer picks a
 * builder from the object's type. Each builder asks the browse tree support for a node of the
 * matching kind, then adds title, artwork, link, favouriting, playlist and pin tags taken from the
 * object. Tracks, programs and radios also get a playback URI built from the service id, item data
 * and the device id passed in at construction. Item URLs decide whether pin information is added.
 * For listing, directory and genre containers, the disableContainerPins flag also has to be off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralvivel.Objects;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.Os.App.Support.Extensions;

namespace Ralvivel.MediaEndpoint
{
    internal class RalvivelMediaDatumFactory
    {
        /// <summary>
        /// Passed as the cutoff to AddImageUrls for every image list this factory adds.
        /// </summary>
        private const int kMinArtworkSizeCutoff = 128;

        /// <summary>
        /// Included in every playback URI and every pin this factory creates.
        /// </summary>
        private readonly string             deviceId;
        private readonly ITagManager        tagManager;
        /// <summary>
        /// Only the listing, directory and genre builders check this flag. Programs, tracks,
        /// albums, playlists, artists and radios add pins whenever they have a URL.
        /// </summary>
        private readonly bool               disableContainerPins;
        private readonly IBrowseTreeSupport browseTreeSupport;

        public RalvivelMediaDatumFactory(ITagManager tagManager, string deviceId, IBrowseTreeSupport browseTreeSupport, bool disableContainerPins)
        {
            this.deviceId               = deviceId;
            this.tagManager             = tagManager;
            this.browseTreeSupport      = browseTreeSupport;
            this.disableContainerPins   = disableContainerPins;
        }

        
        /// <summary>
        /// Only tracks use index. Filter, Language and Place objects share the generic builder, and
        /// any other type gets a placeholder container.
        /// </summary>
        public IMediaDatum CreateContainer(IRalvivelObject obj, int index)
        {
            switch (obj.Type)
            {
                case ERalvivelObjectType.Listing:
                    return CreateContainerFromListing(obj.AsListing());
                case ERalvivelObjectType.Directory:
                    return CreateContainerFromDirectory(obj.AsDirectory());
                case ERalvivelObjectType.Program:
                    return CreateProgram(obj.AsProgram());
                case ERalvivelObjectType.Track:
                    return CreateTrack(obj.AsTrack(), index);
                case ERalvivelObjectType.Album:
                    return CreateAlbum(obj.AsAlbum());
                case ERalvivelObjectType.Playlist:
                    return CreatePlaylist(obj.AsPlaylist());
                case ERalvivelObjectType.Artist:
                    return CreateArtist(obj.AsArtist());
                case ERalvivelObjectType.Genre:
                    return CreateGenre(obj.AsGenre());
                case ERalvivelObjectType.Radio:
                    return CreateRadio(obj.AsRadio());
                case ERalvivelObjectType.Filter:
                    return CreateContainerFromGenericItem(obj.AsFilter());
                case ERalvivelObjectType.Language:
                    return CreateContainerFromGenericItem(obj.AsLanguage());
                case ERalvivelObjectType.Place:
                    return CreateContainerFromGenericItem(obj.AsPlace());
                default:
                    return CreateUnknownContainer(obj);
            }
        }

        public IMediaDatum CreateContainerFromGenericItem(IGenericContainerItem item)
        {
            // Generic items get only a title and a link: no artwork, favouriting or pins.
            var bm = this.browseTreeSupport.CreateContainer(parentContainer: null, pathKey: item.ServiceId, pathValue: item.ItemId, type: new[] { this.tagManager.Container.Title });
            bm.Add(this.tagManager.Container.Title, item.Title);
            bm.Add(this.tagManager.Browse.Link, item.Url);

            return bm;
        }

        public IMediaDatum CreateContainerFromListing(IListing listing)
        {
            var bm = this.browseTreeSupport.CreateContainer(parentContainer: null, pathKey: listing.ServiceId, pathValue: listing.ItemId, type: new[] { this.tagManager.Container.Title });
            bm.Add(this.tagManager.Container.Title, listing.Title);
            bm.AddImageUrls(this.tagManager.Container.Artwork, listing.Images, kMinArtworkSizeCutoff);
            bm.Add(this.tagManager.Browse.Link, listing.Url);

            // The pin type is None. The pin is added only when the listing has a URL and container
            // pins are not disabled.
            if(!this.disableContainerPins && !string.IsNullOrEmpty(listing.Url))
            {
                bm.AddPinInformation(tagManager, EPinType.None, listing.ServiceId, listing.Url, deviceId, null);
            }

            return bm;
        }

        public IMediaDatum CreateContainerFromDirectory(IDirectory directory)
        {
            var bm = this.browseTreeSupport.CreateContainer(parentContainer: null, pathKey: directory.ServiceId, pathValue: directory.ItemId, type: new[] { this.tagManager.Container.Title });
            bm.Add(this.tagManager.Container.Title, directory.Title);
            bm.AddImageUrls(this.tagManager.Container.Artwork, directory.Images, kMinArtworkSizeCutoff);
            bm.Add(this.tagManager.Browse.Link, directory.Url);

            if (!this.disableContainerPins && !string.IsNullOrEmpty(directory.Url))
            {
                bm.AddPinInformation(this.tagManager, EPinType.None, directory.ServiceId, directory.Url, this.deviceId, null);
            }

            return bm;
        }

        public IMediaDatum CreateProgram(IProgram program)
        {
            // A program becomes a mix leaf rather than a container, keyed by its item id.
            var bm = this.browseTreeSupport.CreateMix(parentContainer: null, leafId: program.ItemId);
            bm.Add(this.tagManager.Container.Title, program.Title);
            bm.AddImageUrls(this.tagManager.Container.Artwork, program.Images, kMinArtworkSizeCutoff);
            bm.AddFavouritingInformation(this.tagManager, program.Actions);
            // The mix URI is added even without a program URL. In that case the empty string
            // encodes to an empty mix parameter.
            bm.Add(this.tagManager.Audio.Uri, CreateMixUrlV1(serviceId: program.ServiceId, mixUrl: program.Url ?? string.Empty, deviceId: this.deviceId));

            // The pin uses the Mix type, with the service id passed as pinMode.
            if(!string.IsNullOrEmpty(program.Url))
            {
                bm.AddPinInformation(this.tagManager, EPinType.Mix, pinMode: program.ServiceId, itemUrl: program.Url, deviceId: this.deviceId);
            }

            return bm;
        }

        /// <summary>
        /// Used for object types that no builder handles, so browsing can still show them.
        /// </summary>
        public IMediaDatum CreateUnknownContainer(IRalvivelObject obj)
        {
            var bm = this.browseTreeSupport.CreateContainer(parentContainer: null, pathKey: obj.ServiceId, pathValue: obj.ItemId, type: new[] { this.tagManager.Container.Title });
            // string.Join formats each part with ToString. For example, service "svc", a type
            // value and item "42" give "svc-<type>-42".
            bm.Add(this.tagManager.Container.Title, string.Join("-", obj.ServiceId, obj.Type, obj.ItemId));
            return bm;
        }

        /// <summary>
        /// index is the track's zero-based position in its listing.
        /// </summary>
        public IMediaDatum CreateTrack(ITrack track, int index)
        {
            var bm = this.browseTreeSupport.CreateTrack(parentContainer: null, leafId: track.ItemId);
            bm.Add(this.tagManager.Audio.Title, track.Title);

            // Album title and album artist are added only when present, through their own tag
            // helpers.
            if(!string.IsNullOrEmpty(track.Album?.Title))
            {
                bm.AddAlbumTitleTag(track.Album.Title);
            }

            if (!string.IsNullOrEmpty(track.Album?.Artist?.Title))
            {
                bm.AddAlbumArtistNameTag(track.Album.Artist.Title);
            }

            if(!string.IsNullOrEmpty(track.Artist?.Title))
            {
                bm.Add(this.tagManager.Audio.Artist, track.Artist.Title);
            }

            // Stored one-based, so index 0 becomes track "1".
            bm.Add(this.tagManager.Audio.Track, (index + 1).ToString());

            // Null image lists become empty lists. Track images go before album images in the
            // sequence passed to AddImageUrls.
            var trackImages = track.Images ?? new List<IImage>(0);
            var albumImages = track.Album?.Images ?? new List<IImage>(0);
            bm.AddImageUrls(this.tagManager.Audio.Artwork, trackImages.Concat(albumImages), kMinArtworkSizeCutoff);

            bm.Add(this.tagManager.Audio.Duration, track.Duration.ToString());

            // The URI is added only if at least one stream has a non-empty URL. The URI names the
            // service, track and device, not the stream URL itself.
            if (track?.Streams?.Any(x => !string.IsNullOrEmpty(x.Url)) ?? false)
            {
                bm.Add(this.tagManager.Audio.Uri, CreateTrackUriV1(track.ServiceId, track.ItemId, this.deviceId));
            }

            // Tracks get both favouriting and playlist-management tags from the same action list.
            bm.AddFavouritingInformation(this.tagManager, track.Actions);

            bm.AddPlaylistManagementInformation(this.tagManager, track.Actions);

            if (!string.IsNullOrEmpty(track.Url))
            {
                bm.AddPinInformation(this.tagManager, EPinType.Track, pinMode: track.ServiceId, itemUrl: track.Url, deviceId: this.deviceId);
            }

            return bm;
        }

        /// <summary>
        /// Built as an album leaf keyed by the album's item id.
        /// </summary>
        public IMediaDatum CreateAlbum(IAlbum album)
        {
            var bm = this.browseTreeSupport.CreateAlbum(parentContainer: null, leafId: album.ItemId);
            bm.Add(this.tagManager.Audio.AlbumTitle, album.Title);

            if(!string.IsNullOrEmpty(album.Artist?.Title))
            {
                bm.Add(this.tagManager.Audio.Artist, album.Artist.Title);
            }

            // A zero NumberOfTracks means the count is unknown, so the size of the track
            // collection is used instead. If both are missing, zero results and no tag is added.
            var numTracks = album.NumberOfTracks > 0 ? album.NumberOfTracks : album.Tracks?.CollectionDetails?.Size ?? 0;
            if(numTracks != 0)
            {
                bm.Add(this.tagManager.Audio.Tracks, numTracks.ToString());
            }

            if(album.ReleaseDate.HasValue)
            {
                // ToShortDateString formats the date in the current culture, so the stored text
                // can differ between devices.
                bm.Add(this.tagManager.Audio.Availability, album.ReleaseDate.Value.ToShortDateString());
            }

            bm.AddImageUrls(this.tagManager.Audio.Artwork, album.Images, kMinArtworkSizeCutoff);
            // The link is added without a null check. The pin below, however, needs a non-empty
            // URL.
            bm.Add(this.tagManager.Browse.Link, album.Url);

            bm.AddFavouritingInformation(this.tagManager, album.Actions);

            if (!string.IsNullOrEmpty(album.Url))
            {
                bm.AddPinInformation(tagManager, EPinType.Album, album.ServiceId, album.Url, deviceId);
            }

            return bm;
        }

        /// <summary>
        /// Built as a playlist leaf keyed by the playlist's item id.
        /// </summary>
        public IMediaDatum CreatePlaylist(IPlaylist playlist)
        {
            var bm = this.browseTreeSupport.CreatePlaylist(parentContainer: null, leafId: playlist.ItemId);
            bm.Add(this.tagManager.Playlist.Title, playlist.Title);
            // The same title goes into both playlist title tags.
            bm.Add(this.tagManager.Playlist.PlaylistTitle, playlist.Title);

            // This uses the same fallback as albums: a zero count means the track collection
            // size is used, and zero from both adds no tag.
            var numTracks = playlist.NumberOfTracks > 0 ? playlist.NumberOfTracks : playlist?.Tracks?.CollectionDetails?.Size ?? 0;
            if(numTracks != 0)
            {
                bm.Add(this.tagManager.Playlist.Tracks, numTracks.ToString());
            }

            // Playlist artwork goes under the audio artwork tag, not a playlist tag.
            bm.AddImageUrls(this.tagManager.Audio.Artwork, playlist.Images, kMinArtworkSizeCutoff);
            bm.Add(this.tagManager.Browse.Link, playlist.Url);
            bm.AddFavouritingInformation(this.tagManager, playlist.Actions);
            bm.AddPlaylistManagementInformation(this.tagManager, playlist.Actions);

            if (!string.IsNullOrEmpty(playlist.Url))
            {
                bm.AddPinInformation(this.tagManager, EPinType.Playlist, pinMode: playlist.ServiceId, itemUrl: playlist.Url, deviceId: this.deviceId);
            }

            return bm;
        }

        /// <summary>
        /// The artist name is stored under Audio.Artist, and the node is an artist leaf keyed by
        /// item id.
        /// </summary>
        public IMediaDatum CreateArtist(IArtist artist)
        {
            var bm = this.browseTreeSupport.CreateArtist(parentContainer: null, leafId: artist.ItemId);
            bm.Add(this.tagManager.Audio.Artist, artist.Title);
            bm.AddImageUrls(this.tagManager.Audio.Artwork, artist.Images, kMinArtworkSizeCutoff);
            bm.Add(this.tagManager.Browse.Link, artist.Url);
            bm.AddFavouritingInformation(this.tagManager, artist.Actions);
            if (!string.IsNullOrEmpty(artist.Url))
            {
                bm.AddPinInformation(this.tagManager, EPinType.Artist, artist.ServiceId, artist.Url, this.deviceId);
            }

            return bm;
        }

        /// <summary>
        /// Genres are containers like listings, but they also get favouriting tags and the Genre
        /// pin type.
        /// </summary>
        public IMediaDatum CreateGenre(IGenre genre)
        {
            var bm = this.browseTreeSupport.CreateContainer(parentContainer: null, pathKey: genre.ServiceId, pathValue: genre.ItemId, type: new[] { this.tagManager.Container.Title });
            bm.Add(this.tagManager.Container.Title, genre.Title);
            bm.AddImageUrls(this.tagManager.Container.Artwork, genre.Images, kMinArtworkSizeCutoff);
            bm.Add(this.tagManager.Browse.Link, genre.Url);
            bm.AddFavouritingInformation(this.tagManager, genre.Actions);

            if(!this.disableContainerPins && !string.IsNullOrEmpty(genre.Url))
            {
                bm.AddPinInformation(this.tagManager, EPinType.Genre, genre.ServiceId, genre.Url, this.deviceId);
            }

            return bm;
        }

        /// <summary>
        /// Radio stations use Container.Title for their name, not Audio.Title.
        /// </summary>
        public IMediaDatum CreateRadio(IRadio radio)
        {
            var bm = this.browseTreeSupport.CreateRadioStation(parentContainer: null, leafId: radio.ItemId);
            bm.Add(this.tagManager.Container.Title, radio.Title);

            if(!string.IsNullOrEmpty(radio.Slogan))
            {
                bm.Add(this.tagManager.Radio.Slogan, radio.Slogan);
            }

            if (!string.IsNullOrEmpty(radio.Description))
            {
                bm.Add(this.tagManager.Audio.Description, radio.Description);
            }

            bm.AddImageUrls(this.tagManager.Container.Artwork, radio.Images, kMinArtworkSizeCutoff);
            bm.Add(this.tagManager.Browse.Link, radio.Url);
            bm.AddFavouritingInformation(this.tagManager, radio.Actions);

            if (!string.IsNullOrEmpty(radio.Place?.Title))
            {
                bm.Add(this.tagManager.Audio.Location, radio.Place.Title);
            }

            if (!string.IsNullOrEmpty(radio.Language?.Title))
            {
                bm.Add(this.tagManager.Audio.Language, radio.Language.Title);
            }

            // "Offline" is added only when a stream list exists and is empty. A null stream list
            // adds no availability tag.
            if(radio.Streams != null)
            {
                bool any = radio.Streams.Count > 0;
                if(!any)
                {
                    bm.Add(this.tagManager.Audio.Availability, "Offline");
                }
            }

            // Each network adds its own value, made of its name and description joined by two HTML
            // line breaks.
            if(radio.Networks != null && radio.Networks.Count > 0)
            {
                foreach (var net in radio.Networks)
                {
                    var val = net.Name + "<br><br>" + net.Description;
                    bm.Add(this.tagManager.Radio.Network, val);
                }
            }

            if (!string.IsNullOrEmpty(radio.Url))
            {
                // Radio pins pass a null item URL and the item id as the last argument. The radio
                // URL is only checked for presence.
                bm.AddPinInformation(this.tagManager, EPinType.Radio, radio.ServiceId, null, this.deviceId, radio.ItemId);
            }

            // The radio URI is always added, whether or not the station has streams or a URL.
            bm.Add(this.tagManager.Audio.Uri, CreateRadioUriV1(serviceId: radio.ServiceId, radioId: radio.ItemId, deviceId: this.deviceId));

            return bm;
        }

        private static string CreateTrackUriV1(string serviceId, string trackId, string deviceId)
            => $"{serviceId}://track?version=1&trackId={trackId}&deviceId={deviceId}";

        private static string CreateMixUrlV1(string serviceId, string mixUrl, string deviceId)
        {
            // The mix URL is Base64 encoded, so its own separators cannot break this query string.
            // A null mixUrl would throw here, so a missing URL is passed as an empty string.
            var encodedMixUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(mixUrl));
            // This form has no service scheme: the service goes in the source parameter instead.
            // For example, an empty mix URL gives "play?source=svc&mix=&deviceId=d1".
            return $"play?source={serviceId}&mix={encodedMixUrl}&deviceId={deviceId}";
        }

        /// <summary>
        /// This has the same shape as the track URI, with radio and radioId in place of track and
        /// trackId.
        /// </summary>
        private static string CreateRadioUriV1(string serviceId, string radioId, string deviceId)
            => $"{serviceId}://radio?version=1&radioId={radioId}&deviceId={deviceId}";
    }
}
