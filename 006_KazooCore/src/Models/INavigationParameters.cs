/*
 * Base navigation parameters: parent and own id, an optional title, animation and first-item
 * flags, and a replay marker, with Clone and Merge for copying and combining.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Kazoo.Core.Models
{
    public interface INavigationParameters
    {
        string ParentId { get; set; }
        string Id { get; set; }

        /// <summary>
        /// A null Title is left out of the JSON and reads back as null when absent.
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        string Title { get; set; }

        bool PreventNavigateDownOnFirstItem { get; set; }

        bool PreventAnimationOnClose { get; set; }
        bool PreventAnimationOnOpen { get; set; }
        bool IsReplayed { get; set; }

        INavigationParameters Clone();
        void Merge(INavigationParameters aParams);
    }
}
