/*
 * A playlist is an ordered metadata item holding its tracks; JSON conversion goes through
 * PlaylistConvertor.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;
using System.Collections.Generic;

namespace telreRen
{
    [JsonConverter(typeof (PlaylistConvertor))]
    public interface IPlaylist : IOrderedMetadataStorageItem
    {
        IEnumerable<ITrack> Tracks { get; }
    }
}
