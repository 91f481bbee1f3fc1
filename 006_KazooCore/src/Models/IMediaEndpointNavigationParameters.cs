/*
 * Navigation parameters for browsing a media endpoint: the endpoint id and type, the current and
 * selected data held as JSON strings, the selected index, and optional tab content.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Kazoo.Core.Models
{
    public enum MediaEndpointType
    {
        TuneIn,
        Tidal,
        Qobuz,
        KazooServer,
        Itunes,
        Device,
        UPnP,
        Playlists,
        LorvoNor,
        Deezer
    }

    public interface IMediaEndpointNavigationParameters : INavigationParameters
    {
        string MediaEndpointId { get; set; }
        string DatumJson { get; set; }
        MediaEndpointType MediaEndpointType { get; set; }
        string SelectedDatumJson { get; set; }
        int SelectedIndex { get; set; }

        /// <summary>
        /// Json.NET leaves TabContent out when writing it if it is null, and sets it to null when
        /// reading JSON that lacks it.
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        IEnumerable<string> TabContent { get; set; }
    }
}
