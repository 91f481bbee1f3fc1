/*
 * Converts media datums to and from JSON through plain carrier objects, storing tags as their
 * numeric ids and turning them back into tags through a tag manager held in one static field.
 * WriteJson wraps the datum in a SerializedMediaDatum that copies its id, type tags and each
 * tag/value pair. ReadJson deserializes that carrier, and ToMediaDatum rebuilds the datum from it.
 * Every converter instance shares the same tag manager, so it must be set before any read, either
 * through a constructor or through the TagManager property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CyreTro.Os.App;

namespace telreRen
{
    public class MediaDatumJsonConverter : JsonConverter
    {
        /// <summary>
        /// This field is static, so setting it through any instance or through the property
        /// replaces it for every converter.
        /// </summary>
        private static ITagManager iTagManager;
        
        public MediaDatumJsonConverter()
        {
        }

        /// <summary>
        /// Sets the shared tag manager.
        /// </summary>
        public MediaDatumJsonConverter(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public static ITagManager TagManager
        {
            get
            {
                // Reading a datum before any tag manager has been set trips this assertion.
                Do.Assert(iTagManager != null);
                return iTagManager;
            }
            set
            {
                iTagManager = value;
            }
        }
        
        public override bool CanConvert(Type objectType)
        {
            // True when an IMediaDatum value can be assigned to the requested type, as it can for
            // IMediaDatum itself.
            return objectType.GetTypeInfo().IsAssignableFrom(typeof(IMediaDatum).GetTypeInfo());
        }
        
        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // A JSON null becomes a null datum and never reaches the tag manager.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
        
            var d = serializer.Deserialize<SerializedMediaDatum>(reader);
            return d.ToMediaDatum(TagManager);
        }
        
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            if (value != null)
            {
                serializer.Serialize(writer, new SerializedMediaDatum(value as IMediaDatum));
            }
            else
            {
                writer.WriteNull();
            }
        }
    }

    // Objects to carry data to and from the serializer -  ITags don't make great keys and don't
    // translate properly to and from string.
    // These will be the same for all serialisers that serialise MediaDatum objects with ITags, so
    // it makes sense to serialise them here rather than anywhere else.
    class SerializedMediaDatum
    {
        public SerializedMediaDatum()
        {
        }
        
        /// <summary>
        /// Copies the id, the type tags when present, and each metadata pair in the order the datum
        /// enumerates them.
        /// </summary>
        public SerializedMediaDatum(IMediaDatum aMediaDatum)
        {
            Id = aMediaDatum.Id;
            
            if (aMediaDatum.Type != null)
            {
                Type = new List<SerializedTag>();
                foreach(var tag in aMediaDatum.Type)
                {
                    Type.Add(new SerializedTag(tag));
                }
            }
            
            // An empty datum leaves Metadata null, so reading it back uses the MediaDatum
            // constructor without metadata.
            if (aMediaDatum.Count() > 0)
            {
                Metadata = new List<KeyValuePair<SerializedTag, SerializedMediaValue>>();
                foreach(var item in aMediaDatum)
                {
                    Metadata.Add(
                        new KeyValuePair<SerializedTag, SerializedMediaValue>(
                            new SerializedTag(item.Key)
                        ,   new SerializedMediaValue(item.Value)
                        )
                    );
                }
            }
        }
        
        /// <summary>
        /// Maps each stored tag id back to a tag through the given tag manager. When Type or
        /// Metadata was left null, the rebuilt datum gets a null type or no metadata.
        /// </summary>
        public IMediaDatum ToMediaDatum(ITagManager aTagManager)
        {
            MediaMetadata metadata = null;
            if (Metadata != null)
            {
                metadata = new MediaMetadata();
                
                foreach(var item in Metadata)
                {
                    metadata.Add(aTagManager[item.Key.Id], item.Value.GetMediaValue());
                }
            }
            
            ITag[] type = null;
            if (Type != null)
            {
                type = Type.Select(t => aTagManager[t.Id]).ToArray();
            }
            
            if (metadata == null)
            {
                return new MediaDatum(Id, type);
            }
            return new MediaDatum(metadata, Id, type);
        }

        public string Id { get; set; }
        
        public IList<SerializedTag> Type { get; set; }
        
        public IList<KeyValuePair<SerializedTag, SerializedMediaValue>> Metadata { get; set; }
    }

    class SerializedTag
    {
        public SerializedTag()
        {
    
        }
        
        public SerializedTag(ITag aTag)
        {
            Id = aTag.Id;
        }
        
        /// <summary>
        /// Only the numeric id is stored here; the tag itself is recovered later by looking the id
        /// up in the tag manager.
        /// </summary>
        public UInt32 Id { get; set; }
    }
    
    class SerializedMediaValue
    {
        public SerializedMediaValue()
        {
        }
        
        /// <summary>
        /// Keeps both the single value and the list of values.
        /// </summary>
        public SerializedMediaValue(IMediaValue aMediaValue)
        {
            Value = aMediaValue.Value;
            Values = aMediaValue.Values;
        }
        
        public String Value { get; set; }
        
        public IEnumerable<String> Values { get; set; }
        
        public IMediaValue GetMediaValue()
        {
            if (Value == null)
            {
                return new MediaValue(Value, false);
            }
            
            return new MediaValue(Values, (String)null, false);
        }
    }
}
