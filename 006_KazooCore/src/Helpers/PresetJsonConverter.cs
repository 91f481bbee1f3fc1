using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using Newtonsoft.Json;

namespace Kazoo.Core.Helpers
{
    /// <summary>
    /// A preset is a live entry of a player's list and cannot be rebuilt from text, so it is
    /// written as a key that reads back the same preset while this process holds it.
    /// </summary>
    internal class PresetJsonConverter : JsonConverter
    {
        static readonly Dictionary<string, WeakReference<IMediaPreset>> kPresets = new Dictionary<string, WeakReference<IMediaPreset>>();

        public override bool CanConvert(Type objectType)
        {
            return typeof(IMediaPreset).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IMediaPreset preset = null;
            lock (kPresets)
            {
                WeakReference<IMediaPreset> entry;
                if (reader.Value is string key && kPresets.TryGetValue(key, out entry))
                {
                    entry.TryGetTarget(out preset);
                }
            }
            return preset;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string key = Guid.NewGuid().ToString("N");
            lock (kPresets)
            {
                kPresets[key] = new WeakReference<IMediaPreset>((IMediaPreset)value);
            }
            writer.WriteValue(key);
        }
    }
}
