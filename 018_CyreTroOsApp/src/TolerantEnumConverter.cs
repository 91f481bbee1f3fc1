using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Reads an enum from its name or its EnumMember value, as StringEnumConverter does, but reads
    /// an unknown or missing value as the enum's default (its first member) instead of failing.
    /// </summary>
    public class TolerantEnumConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader aReader, Type aObjectType, object aExistingValue, JsonSerializer aSerializer)
        {
            Type type = Nullable.GetUnderlyingType(aObjectType) ?? aObjectType;
            try
            {
                object value = base.ReadJson(aReader, aObjectType, aExistingValue, aSerializer);
                return value ?? (type == aObjectType ? Activator.CreateInstance(type) : null);
            }
            catch (JsonSerializationException)
            {
                return Activator.CreateInstance(type);
            }
        }
    }
}
