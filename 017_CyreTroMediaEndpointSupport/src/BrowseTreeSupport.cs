/*
 * Builds and reads media datum IDs as endpoint URIs. The host is the root ID, the path is the
 * parent's key/value segments plus the new pair, and a query carries the datum type. Each Create
 * method supplies a type, a key name and tags to CreateDatum. Search, GetKeyId and GetDatumType
 * recover values from an ID, and every public reader first asserts via Supports that the ID
 * belongs to this root. A child's path extends its parent's, so any ancestor's ID can be found in
 * a descendant's URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Generates a tree structure where the ID is a hierarchical path structure of the datum's lineage.
    ///
    /// e.g. endpoint://rootId/Artist/{artistId}/Album/{albumId}/Track/{trackId}?type=Track
    /// </summary>
    public class BrowseTreeSupport : IBrowseTreeSupport
    {
        /// <summary>
        /// The rootId var is to uniquely identify the root node of the the datum tree.
        /// </summary>
        private readonly string rootId;

        /// <summary>
        /// Supplies the tags attached to each created datum. The tags only go on the MediaDatum and
        /// are never encoded in the URI.
        /// </summary>
        private readonly ITagManager tagManager;

        public BrowseTreeSupport(string rootId, ITagManager tagManager)
        {
            this.rootId = rootId;
            this.tagManager = tagManager;
        }

        public MediaDatum CreatePlaylist(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null, bool sortable = false)
        {
            // The Sortable browse tag is added alongside the Playlist tag only when sortable is
            // true.
            return CreateDatum(parentContainer, EDatumType.Playlist, IdKeyName(EDatumType.Playlist), id, additionalParams, sortable == true ? new ITag[] { tagManager.Playlist.Playlist, tagManager.Browse.Sortable } : new ITag[] { tagManager.Playlist.Playlist });
        }

        public MediaDatum CreateAlbum(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            return CreateDatum(parentContainer, EDatumType.Album, IdKeyName(EDatumType.Album), id, additionalParams, tagManager.Audio.Album);
        }

        public MediaDatum CreateArtist(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            // Artists get two tags, the Artist audio tag and the container Title tag.
            return CreateDatum(parentContainer, EDatumType.Artist, IdKeyName(EDatumType.Artist), id, additionalParams, tagManager.Audio.Artist, tagManager.Container.Title);
        }

        public MediaDatum CreateTrack(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            // Tracks are created with no tags, only the URI.
            return CreateDatum(parentContainer, EDatumType.Track, IdKeyName(EDatumType.Track), id, additionalParams);
        }

        public MediaDatum CreateRadioStation(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            return CreateDatum(parentContainer, EDatumType.RadioStation, IdKeyName(EDatumType.RadioStation), id, additionalParams, tagManager.Radio.Station);
        }

        public MediaDatum CreateRadioShow(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            return CreateDatum(parentContainer, EDatumType.RadioShow, IdKeyName(EDatumType.RadioShow), id, additionalParams, tagManager.Radio.Show);
        }

        public MediaDatum CreatePodcast(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            return CreateDatum(parentContainer, EDatumType.Podcast, IdKeyName(EDatumType.Podcast), id, additionalParams, tagManager.Audio.Podcast);
        }

        public MediaDatum CreateEpisode(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            return CreateDatum(parentContainer, EDatumType.Episode, IdKeyName(EDatumType.Episode), id, additionalParams, tagManager.Audio.Episode);
        }

        public MediaDatum CreateMix(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
        {
            return CreateDatum(parentContainer, EDatumType.Mix, IdKeyName(EDatumType.Mix), id, additionalParams, tagManager.Audio.Mix);
        }

        /// <summary>
        /// Container IDs use a caller-supplied path key rather than a derived one, so GetKeyId
        /// cannot be used on them; it asserts the type is not Container.
        /// </summary>
        public MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, params ITag[] type)
        {
            return CreateContainer(parentContainer, pathKey, pathValue, null, type);
        }

        public MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type)
        {
            return CreateDatum(parentContainer, EDatumType.Container, pathKey, pathValue, additionalParams, type);
        }

        public bool Supports(IMediaDatum mediaDatum)
        {
            return mediaDatum.Id != null && mediaDatum.Id.StartsWith(string.Format("endpoint://{0}", rootId));
        }

        /// <summary>
        /// "type" is read from the URI query. Any other key is looked up as a path segment and the
        /// segment after it is returned. For path ArtistId/a1/AlbumId/b2, key "AlbumId" gives "b2".
        /// A missing key, or a key in the last segment, gives null.
        /// </summary>
        public string Search(IMediaDatum mediaDatum, string pathKey)
        {
            Do.Assert(Supports(mediaDatum));

            if (pathKey == "type")
            {
                var uri = new Uri(mediaDatum.Id);
                // Uri.Query includes the leading '?', which is dropped before parsing.
                var query = Lri.ParseQuery(uri.Query.Substring(1));

                return query["type"];
            }
            else
            {
                var datumPath = ParsePath(mediaDatum.Id);
                return datumPath
                    .SkipWhile(s => s != pathKey)
                    .Skip(1)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// The key name comes from the datum's type. An Album datum is searched for "AlbumId" and
        /// returns the value after it.
        /// </summary>
        public string GetKeyId(IMediaDatum datum)
        {
            Do.Assert(Supports(datum));
            var type = GetDatumType(datum);
            Do.Assert(type != EDatumType.Container);
            return Search(datum, IdKeyName(type));
        }

        public EDatumType GetDatumType(IMediaDatum datum)
        {
            Do.Assert(Supports(datum));
            EDatumType datumType;
            // The type query value must parse as an EDatumType name, such as "Track".
            Do.Assert(Enum.TryParse(Search(datum, "type"), out datumType));
            return datumType;
        }

        /// <summary>
        /// Appends "Id" to the enum name, so EDatumType.RadioShow becomes "RadioShow" + "Id".
        /// </summary>
        private string IdKeyName(EDatumType datumType)
        {
            return datumType.ToString() + "Id";
        }

        /// <summary>
        /// Example: CreateArtist(null, "a1") gives path ArtistId/a1 and query type=Artist.
        /// CreateAlbum on that artist with "b2" gives path ArtistId/a1/AlbumId/b2 and query
        /// type=Album.
        /// </summary>
        private MediaDatum CreateDatum(IMediaDatum parentDatum, EDatumType datumType, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type)
        {
            Do.Assert(parentDatum == null || Supports(parentDatum));

            // Scheme "endpoint" with the root ID as host, matching the prefix Supports checks.
            var datumUri = new UriBuilder("endpoint", rootId);

            IList<string> datumPath = new List<string>();
            if (parentDatum != null)
            {
                // The parent's segments are copied into a new list, so adding to it leaves the
                // parent's ID unchanged.
                datumPath = ParsePath(parentDatum.Id);
            }

            // Parent datum shouldn't have a path value for the child type...
            Do.Assert(!datumPath.Contains(pathKey));

            datumPath.Add(pathKey);
            datumPath.Add(pathValue);

            // Set the datum path.
            datumUri.Path = string.Join("/", datumPath.ToArray());

            var queryParameters = new List<string>();
            // The type parameter always comes first. Additional parameters follow in the
            // dictionary's enumeration order.
            queryParameters.Add(string.Format("type={0}", datumType));
            if (additionalParams != null)
            {
                foreach (var additionalParam in additionalParams)
                {
                    queryParameters.Add(additionalParam.Key + "=" + additionalParam.Value);
                }
            }

            datumUri.Query = string.Join("&", queryParameters);

            return new MediaDatum(datumUri.Uri.ToString(), type);
        }

        /// <summary>
        /// The query is cut off at '?' before the path is split into segments. The result is a new
        /// mutable list that callers may extend.
        /// </summary>
        private IList<string> ParsePath(string datumUri)
        {
            var uri = new Uri(datumUri);
            var pathSegments = Lri.ParsePath(uri.PathAndQuery.Split('?')[0]);
            return new List<string>(pathSegments);
        }
    }
}
