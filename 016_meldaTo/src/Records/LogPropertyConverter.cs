/*
 * Makes ILogProperty values readable from JSON by always creating a LogProperty. WriteJson is not
 * used for writing, because the base reports CanWrite as false.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace meldaTo.Records
{
    public class LogPropertyConverter : JsonCreationConverter<ILogProperty>
    {
        protected override ILogProperty Create(Type objectType, JObject jObject)
        {
            return new LogProperty();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
