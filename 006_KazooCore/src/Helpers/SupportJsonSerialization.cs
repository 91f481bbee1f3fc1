/*
 * Sends all JSON conversion through Json.NET with one shared array of three converters for tags,
 * media data and presets, so every Serialize and Deserialize overload applies the same custom
 * handling.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;
using System;
using telreRen;

namespace Kazoo.Core.Helpers
{
    /// <summary>
    /// Serializes and deserializes JSON using the converters for tags, media data and presets.
    /// </summary>
    internal static class SupportJsonSerialization
    {
        public static string Serialize(object obj, bool indent = false)
        {
            // Maps true to Formatting.Indented and false to Formatting.None, then delegates to the
            // Formatting overload.
            return Serialize(obj, indent ? Formatting.Indented : Formatting.None);
        }

        public static string Serialize(object obj, Formatting formatting)
        {
            return JsonConvert.SerializeObject(obj, formatting, kConverters);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, kConverters);
        }

        public static object Deserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, kConverters);
        }

        private static readonly JsonConverter kTagConverter = new TagConverter();
        private static readonly JsonConverter kMediaDatumConverter = new MediaDatumJsonConverter(new TagManager());
        private static readonly JsonConverter kPresetConverter = new PresetJsonConverter();
        /// <summary>
        /// Static field initializers run in textual order, so the three converter fields above are
        /// already set when this array reads them.
        /// </summary>
        public static readonly JsonConverter[] kConverters = new JsonConverter[] { kTagConverter, kMediaDatumConverter, kPresetConverter };
    }
}
