/*
 * A track is an ordered metadata item that refers back to its playlist.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace telreRen
{
    [JsonConverter(typeof(TrackConvertor))]
    public interface ITrack : IOrderedMetadataStorageItem
    {
        IPlaylist Playlist { get; }
    }
}
