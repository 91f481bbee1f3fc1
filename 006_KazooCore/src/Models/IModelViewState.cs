/*
 * Serialisable navigation view state. Entries are added or updated from parameters and a
 * view-model type and found by id, with a root and a browsable leaf tracked separately.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Kazoo.Core.Models
{
    public interface IModelViewState
    {
        /// <summary>
        /// Json.NET skips writing Version when it equals 2 and fills in 2 when the property is
        /// missing on read.
        /// </summary>
        [DefaultValue(2)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        uint Version { get; }
        ViewStateEntry AddOrUpdate(INavigationParameters aChild, System.Type aVmType);
        ViewStateEntry Find(string aId);
        ViewStateEntry BrowsableLeaf { get; set; }
        ViewStateEntry Root { get; set; }
        string Serialise();
    }
}
