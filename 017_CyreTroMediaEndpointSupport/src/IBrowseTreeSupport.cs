/*
 * Declares helpers that build MediaDatum nodes for a browse tree and read them back. Each leaf
 * Create method takes the parent container and a leaf id, plus optional extra parameters.
 * CreateContainer instead takes a path key and value and tags the node with any number of ITag
 * types. GetKeyId, Search, GetDatumType and Supports inspect an existing datum, so a node can
 * later be classified into EDatumType.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Kinds of datum that GetDatumType can report; there is one member per Create method, with
    /// Container matching CreateContainer.
    /// </summary>
    public enum EDatumType
    {
        Album,
        Artist,
        Playlist,
        Track,
        Container,
        RadioStation,
        RadioShow,
        Podcast,
        Episode,
        Mix
    }

    public interface IBrowseTreeSupport
    {
        /// <summary>
        /// Only playlists take a sortable flag; when additionalParams is omitted it defaults to
        /// null.
        /// </summary>
        MediaDatum CreatePlaylist(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null, bool sortable = false);
        MediaDatum CreateAlbum(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateArtist(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateTrack(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateRadioStation(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateRadioShow(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);

        MediaDatum CreateEpisode(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);
        MediaDatum CreatePodcast(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);

        MediaDatum CreateMix(IMediaDatum parentContainer, string leafId, Dictionary<string, string> additionalParams = null);

        /// <summary>
        /// The params array allows zero or more type tags; the second overload puts
        /// additionalParams before them because a params array must come last.
        /// </summary>
        MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, params ITag[] type);
        MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type);

        string GetKeyId(IMediaDatum datum);
        
        string Search(IMediaDatum mediaDatum, string pathKey);
        
        EDatumType GetDatumType(IMediaDatum datum);
        
        bool Supports(IMediaDatum datum);
    }
}
