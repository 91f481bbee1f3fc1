using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Turns datums into JSON text and back, for navigation parameters and stored pins and
    /// playlists. Tags are written as their ids, so reading needs the same vocabulary:
    /// {"Id":"...","Type":[118],"Metadata":[{"Tag":118,"Values":["Title"]}]}.
    /// </summary>
    public static class MediaDatumSerializationExtensions
    {
        public static string SerializeDatum(this ITagManager aTagManager, IMediaDatum aDatum)
        {
            return ToJson(aDatum).ToString(Formatting.None);
        }

        public static string SerializeDatums(this ITagManager aTagManager, IEnumerable<IMediaDatum> aDatums)
        {
            return new JArray(aDatums.Select(ToJson)).ToString(Formatting.None);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a tag id this manager does not know; no JSON (null or empty) gives null.
        /// </summary>
        public static IMediaDatum DeserializeDatum(this ITagManager aTagManager, string aJson)
        {
            return string.IsNullOrEmpty(aJson) ? null : FromJson(aTagManager, JToken.Parse(aJson));
        }

        public static IList<IMediaDatum> DeserializeDatums(this ITagManager aTagManager, string aJson)
        {
            return JArray.Parse(aJson).Select(d => FromJson(aTagManager, d)).ToList();
        }

        private static JToken ToJson(IMediaDatum aDatum)
        {
            if (aDatum == null)
            {
                return JValue.CreateNull();
            }
            var metadata = new JArray(aDatum.Select(p => new JObject
            {
                { "Tag", p.Key.Id },
                { "Values", new JArray(p.Value.Values) }
            }));
            return new JObject
            {
                { "Id", aDatum.Id },
                { "Type", aDatum.Type == null ? JValue.CreateNull() : new JArray(aDatum.Type.Select(t => t.Id)) },
                { "Metadata", metadata }
            };
        }

        private static IMediaDatum FromJson(ITagManager aTagManager, JToken aJson)
        {
            if (aJson.Type == JTokenType.Null)
            {
                return null;
            }
            var type = aJson["Type"];
            var datum = new MediaDatum((string)aJson["Id"],
                type.Type == JTokenType.Null ? null : type.Select(t => aTagManager[(uint)t]).ToArray());
            foreach (var pair in aJson["Metadata"])
            {
                datum.Add(aTagManager[(uint)pair["Tag"]], new MediaValue(pair["Values"].Select(v => (string)v)));
            }
            return datum;
        }
    }
}
