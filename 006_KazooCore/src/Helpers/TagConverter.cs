/*
 * Writes each tag to JSON as its numeric id and reads that id back into a tag from one shared
 * TagManager.
 */
using System;
using CyreTro.Os.App;
using Newtonsoft.Json;

namespace Kazoo.Core.Helpers
{
    /// <summary>
    /// Writes a tag as its id and reads it back through the system tags.
    /// </summary>
    internal class TagConverter : JsonConverter
    {
        static readonly ITagManager kTagManager = new TagManager();

        public override bool CanConvert(Type objectType)
        {
            return typeof(ITag).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null reads back as null; any other value, such as the number 12 or the string
            // "12", is converted to a uint and looked up.
            return reader.TokenType == JsonToken.Null ? null : kTagManager[Convert.ToUInt32(reader.Value)];
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((ITag)value).Id);
        }
    }
}
