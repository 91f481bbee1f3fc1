/*
 * Writes a Version as a JSON object of its four parts and reads such an object back into a
 * Version.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using CyreTro.Os.App;

namespace telreRen
{
    public class VersionJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Written as its parts, the form ReadJson reads (the serializer alone writes "2.0").
            var version = (Version)value;
            serializer.Serialize(writer, new Dictionary<String, Int32> { { "Major", version.Major }, { "Minor", version.Minor }, { "Build", version.Build }, { "Revision", version.Revision } });
        }
        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Major is required: without it the dictionary lookup throws. Any other part that is
            // missing or -1 becomes 0, so a "2.0" version written with Build and Revision of -1
            // reads back as 2.0.0.0.
            var items = serializer.Deserialize<Dictionary<String, Int32>>(reader);
            
            var major = items["Major"];
            // System.Version never reports -1 for Major, so a stored -1 trips this assertion.
            Do.Assert(major != -1);
            
            var minor = 0;
            if (items.ContainsKey("Minor") && items["Minor"] != -1)
            {
                minor = items["Minor"];
            }
            
            var build = 0;
            if (items.ContainsKey("Build") && items["Build"] != -1)
            {
                build = items["Build"];
            }
            
            var revision = 0;
            if (items.ContainsKey("Revision") && items["Revision"] != -1)
            {
                revision = items["Revision"];
            }
                        
            return new Version(major, minor, build, revision);
        }
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }
    }
}
