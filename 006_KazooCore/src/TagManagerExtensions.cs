/*
 * Classifies media items and metadata for the browsing code by inspecting tags looked up through
 * an ITagManager. Item kinds are decided mostly from the first entry of a datum's Type list. Tab
 * checks first pass the types through GetFilteredType, which drops the Favourites, Sortable and
 * New markers so that only structural tags are counted. Service checks look at the audio URI, and
 * the artwork helpers build on GetNonEmptyTagValues to pick an image URI. Most predicates return
 * false for a null datum or metadata rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public static class TagManagerExtensions
    {
        public static string GetHighResArtworkUri(this ITagManager aTagManager, IMediaMetadata aMediaMetadata)
        {
            // This branch applies only to the three streaming services, and only when an audio
            // artwork tag exists. LastOrDefault returns null, not an empty string, when that tag
            // has no values.
            if ((aTagManager.IsTidal(aMediaMetadata) || aTagManager.IsQobuz(aMediaMetadata) || aTagManager.IsDeezer(aMediaMetadata)) && aMediaMetadata[aTagManager.Audio.Artwork] != null)
            {
                //with tidal we first try and get the last of the list, as this is typically the highest resolution
                return aMediaMetadata[aTagManager.Audio.Artwork].Values.LastOrDefault();
            }
            if (aTagManager.HasArtwork(aMediaMetadata))
            {
                //in every other case use the appendsize call
                var uri = aTagManager.GetArtworkUri(aMediaMetadata);
                // Reached for every other source, and for those three services when they carry
                // only container artwork; AppendSize is passed 0 as its size argument.
                return CoreHelper.AppendSize(uri, 0);
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps an input URI to an image name using its systemName query parameter. The value is
        /// lowercased and matched in a fixed order, and the first hit wins. A URI without that
        /// parameter, or with an unmatched name, gets input_type_default. The string must be an
        /// absolute URI, since System.Uri throws on anything else.
        /// </summary>
        public static string GetExternalInputImageName(this ITagManager tagManager, string uri)
        {
            var imageName = "input_type_default";

            var u = new System.Uri(uri);
            var dict = Lri.ParseQuery(u.Query.TrimStart('?', ' '));
            if (dict.ContainsKey("systemName"))
            {
                var systemName = dict["systemName"].ToLowerInvariant();
                // Order matters: "Analog Balanced" becomes "analog balanced", hits the analog test
                // first and yields input_type_analog_rca, never the balanced image.
                if (systemName.Contains("spdif"))
                {
                    imageName = "input_type_spdif";
                }
                else if (systemName.Contains("analog") || systemName.Contains("phono"))
                {
                    imageName = "input_type_analog_rca";
                }
                else if (systemName.Contains("tos"))
                {
                    imageName = "input_type_tos";
                }
                else if (systemName.Contains("hdmi"))
                {
                    imageName = "input_type_hdmi";
                }
                else if (systemName.Contains("balanced"))
                {
                    imageName = "input_type_analog_balanced";
                }
                else if (systemName == "front aux")
                {
                    // Only an exact match counts here. "Front Aux" lowercases to "front aux" and,
                    // since it contains none of the earlier substrings, gets the 3.5 mm image;
                    // "Front Aux 2" falls back to the default.
                    imageName = "input_type_analog_3point5mm";
                }
            }
            return imageName;
        }

        public static string GetExternalInputImageName(this ITagManager tagManager, IMediaMetadata metadata)
        {
            string imageName = "input_type_default";

            // Audio artwork takes priority. Container artwork is used only when the item has no
            // audio artwork tag at all, and the chosen tag's Value is treated as the input URI.
            IMediaValue mediaValue = metadata[tagManager.Audio.Artwork] ?? metadata[tagManager.Container.Artwork];

            if (mediaValue != null)
            {
                return tagManager.GetExternalInputImageName(mediaValue.Value);
            }
            else
            {
                return imageName;
            }
        }

        /// <summary>
        /// Checks only the first, unfiltered type entry, so a leading Favourites marker makes this
        /// false.
        /// </summary>
        public static bool IsAlbum(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null
                && aMediaDatum.Type.Any()
                && (aMediaDatum.Type.ElementAt(0) == aTagManager.Audio.Album || aMediaDatum.Type.ElementAt(0) == aTagManager.Audio.AlbumTitle);
        }

        /// <summary>
        /// An item can be pinned only when all three pin tags (mode, type and URI) are present with
        /// non-empty values.
        /// </summary>
        public static bool CanPin(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && !string.IsNullOrEmpty(aMediaDatum[aTagManager.Pins.Mode]?.Value) && !string.IsNullOrEmpty(aMediaDatum[aTagManager.Pins.Type]?.Value) && !string.IsNullOrEmpty(aMediaDatum[aTagManager.Pins.Uri]?.Value);
        }

        /// <summary>
        /// A track is an item with no type entries at all; for a non-null datum IsContainer is its
        /// exact opposite.
        /// </summary>
        public static bool IsTrack(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return !aMediaDatum.Type.Any();
        }

        /// <summary>
        /// Any of three different tags in the first position counts as a playlist.
        /// </summary>
        public static bool IsPlaylist(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any() && (aMediaDatum.Type.ElementAt(0) == aTagManager.Audio.Playlist || aMediaDatum.Type.ElementAt(0) == aTagManager.Playlist.Playlist || aMediaDatum.Type.ElementAt(0) == aTagManager.Playlist.PlaylistTitle);
        }

        public static bool IsContainer(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any();
        }

        public static bool IsArtist(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any() && aMediaDatum.Type.ElementAt(0) == aTagManager.Audio.Artist;
        }

        public static bool IsComposer(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any() && aMediaDatum.Type.ElementAt(0) == aTagManager.Audio.Composer;
        }

        public static bool IsPlaylistFolderContainer(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any() && aMediaDatum.Type.ElementAt(0) == aTagManager.Container.Description;
        }

        public static bool IsArtworkContainer(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            // Operator precedence groups the test as: more than one type, and either
            // Container.Title followed by Playlist.Playlist, or System.Folder first. In both cases
            // container artwork must be present. For example, [System.Folder, Container.Title]
            // with artwork is true, while [Container.Title] alone is false.
            return aMediaDatum != null && aMediaDatum[aTagManager.Container.Artwork] != null && (aMediaDatum.Type.Count() > 1 && (aMediaDatum.Type.ElementAt(0) == aTagManager.Container.Title && aMediaDatum.Type.ElementAt(1) == aTagManager.Playlist.Playlist || aMediaDatum.Type.ElementAt(0) == aTagManager.System.Folder));
        }

        public static bool HasArtwork(this ITagManager aTagManager, IMediaMetadata aMediaMetadata)
        {
            return !string.IsNullOrEmpty(aTagManager.GetArtworkUri(aMediaMetadata));
        }

        /// <summary>
        /// Audio artwork is preferred over container artwork. Within a tag the first non-empty
        /// value wins, and empty strings are skipped so a blank entry never hides a later real one.
        /// </summary>
        public static string GetArtworkUri(this ITagManager aTagManager, IMediaMetadata aMediaMetadata)
        {
            var audioArtworkTagValues = aMediaMetadata.GetNonEmptyTagValues(aTagManager.Audio.Artwork);
            if (audioArtworkTagValues.Any())
            {
                return audioArtworkTagValues.First();
            }

            var containerArtworkTagValues = aMediaMetadata.GetNonEmptyTagValues(aTagManager.Container.Artwork);
            if (containerArtworkTagValues.Any())
            {
                return containerArtworkTagValues.First();
            }

            return string.Empty;
        }

        public static IEnumerable<string> GetNonEmptyTagValues(this IMediaMetadata aMediaMetadata, ITag aTag)
        {
            // Returns an empty sequence rather than null, so callers can use Any and First without
            // null checks.
            return aMediaMetadata != null && aMediaMetadata[aTag] != null ? aMediaMetadata[aTag].Values.Where(v => !string.IsNullOrEmpty(v)) : Enumerable.Empty<string>();
        }

        public static IReadOnlyList<ITag> GetFilteredType(this IMediaDatum datum, ITagManager tagManager)
        {
            // Strips the marker tags so that positional checks see only structural types; returns
            // null when the datum or its Type list is null. For example, [Favourites,
            // Container.Title, System.Folder] becomes [Container.Title, System.Folder].
            return datum?.Type?.Where(x => x != tagManager.Browse.Favourites && x != tagManager.Browse.Sortable && x != tagManager.Browse.New).ToList();
        }

        public static bool IsStation(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any() && aMediaDatum.Type.ElementAt(0) == aTagManager.Radio.Station;
        }

        public static bool IsEpisode(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any() && aMediaDatum.Type.ElementAt(0) == aTagManager.Audio.Episode;
        }

        public static bool IsMix(this ITagManager tagManager, IMediaDatum mediaDatum)
        {
            return mediaDatum != null && mediaDatum.Type.Any() && mediaDatum.Type.ElementAt(0) == tagManager.Audio.Mix;
        }

        public static bool IsShow(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null && aMediaDatum.Type.Any() && aMediaDatum.Type.ElementAt(0) == aTagManager.Radio.Show;
        }

        public static bool IsTidalOrQobuz(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aMetadata != null && (aTagManager.IsTidal(aMetadata) || aTagManager.IsQobuz(aMetadata));
        }

        /// <summary>
        /// These service checks read the Value of the audio URI tag. Spotify, Tidal, Qobuz and
        /// Deezer are matched by URI scheme prefix, and TuneIn and IsLorvoNor by a host substring
        /// anywhere in the URI.
        /// </summary>
        public static bool IsSpotify(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aMetadata != null && aMetadata[aTagManager.Audio.Uri] != null && aMetadata[aTagManager.Audio.Uri].Value.StartsWith("spotify://");
        }

        public static bool IsTidal(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aMetadata != null && aMetadata[aTagManager.Audio.Uri] != null && aMetadata[aTagManager.Audio.Uri].Value.StartsWith("tidal://");
        }

        public static bool IsQobuz(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aMetadata != null && aMetadata[aTagManager.Audio.Uri] != null && aMetadata[aTagManager.Audio.Uri].Value.StartsWith("qobuz://");
        }

        public static bool IsTuneIn(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aMetadata != null && aMetadata[aTagManager.Audio.Uri] != null && aMetadata[aTagManager.Audio.Uri].Value.Contains("opml.radiotime.com");
        }

        public static bool IsLorvoNor(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aMetadata != null && aMetadata[aTagManager.Audio.Uri] != null && aMetadata[aTagManager.Audio.Uri].Value.Contains("lorvonor.com");
        }

        public static bool IsDeezer(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aMetadata != null && aMetadata[aTagManager.Audio.Uri] != null && aMetadata[aTagManager.Audio.Uri].Value.StartsWith("deezer://");
        }

        /// <summary>
        /// Deezer is the only service treated as Ralvivel here.
        /// </summary>
        public static bool IsRalvivel(this ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            return aTagManager.IsDeezer(aMetadata);
        }

        /// <summary>
        /// An item is expandable when it has more than two filtered types, or when it is a Tidal or
        /// Qobuz genre tab (exactly two). For example, [Container.Title, System.Folder] is a Tidal
        /// genre tab and so is expandable, while [Audio.Album] is not.
        /// </summary>
        public static bool IsExpandable(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            if (aMediaDatum == null)
            {
                return false;
            }

            var  datum = aMediaDatum.GetFilteredType(aTagManager);
            if (datum == null)
            {
                return false;
            }

            if (datum.Count <= 2 && !aTagManager.IsTidalGenreTab(aMediaDatum) && !aTagManager.IsQobuzGenreTab(aMediaDatum))
            {
                return false;
            }

            return true;
        }

        public static bool ShouldAutoSelectFirstItem(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            if (aMediaDatum == null)
            {
                return false;
            }

            var datum = aMediaDatum.GetFilteredType(aTagManager);
            if (datum == null)
            {
                return false;
            }

            // Uses the same null checks as IsExpandable, so for any datum with a type list this is
            // simply its negation.
            return !IsExpandable(aTagManager, aMediaDatum);
        }

        public static bool IsTidalGenreTab(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            if (aMediaDatum == null)
            {
                return false;
            }

            var datum = aMediaDatum.GetFilteredType(aTagManager);
            if (datum == null)
            {
                return false;
            }

            // Matches exactly two filtered types with System.Folder second; the first type is not
            // checked.
            return datum.Count() == 2 && datum.ElementAt(1) == aTagManager.System.Folder; 
        }

        public static bool IsQobuzGenreTab(this ITagManager tagManager, IMediaDatum datum)
        {
            if (datum == null)
            {
                return false;
            }

            var types = datum.GetFilteredType(tagManager);
            if (types == null)
            {
                return false;
            }

            // Same shape as the Tidal check, but with Browse.Genres in second place.
            return types.Count == 2 && types[1] == tagManager.Browse.Genres;
        }

        public static bool IsTracksTab(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            if (aMediaDatum == null)
            {
                return false;
            }

            var datum = aMediaDatum.GetFilteredType(aTagManager);
            if (datum == null)
            {
                return false;
            }

            // A single filtered type of Container.Title or System.Folder marks the tracks tab; a
            // second type, as in a Tidal genre tab, rules it out.
            if(datum.Count() == 1 && (
                datum.ElementAt(0) == aTagManager.Container.Title ||
                datum.ElementAt(0) == aTagManager.System.Folder
                ))
            {
                return true;
            }

            return false;
        }

        public static bool IsItunesPlaylistsTab(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            if (aMediaDatum == null)
            {
                return false;
            }

            var datum = aMediaDatum.GetFilteredType(aTagManager);
            if (datum == null)
            {
                return false;
            }

            if (datum.Count() == 1 && datum.ElementAt(0) == aTagManager.Audio.Playlist)
            {
                return true;
            }

            return false;
        }

        public static bool IsQobuzBrowseArtist(this ITagManager aTagManager, IMediaDatum mediaDatum)
        {
            if (mediaDatum == null)
            {
                return false;
            }

            var datum = mediaDatum.GetFilteredType(aTagManager);
            if (datum == null)
            {
                return false;
            }

            // Needs both the two-type shape and an Id under the Qobuz root endpoint prefix, so the
            // same types from another service return false.
            if (datum.Count() == 2 &&
                datum[0] == aTagManager.Audio.Artist &&
                datum[1] == aTagManager.Container.Title &&
                mediaDatum.Id.StartsWith("endpoint://qobuz.com/root/"))
            {
                return true;
            }

            return false;
        }
    }
}
