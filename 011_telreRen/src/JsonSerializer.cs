/*
 * Converts objects between an interface type and JSON text, building the concrete implementation
 * type when reading; constructing one sets the tag manager that media datum conversion shares
 * statically.
 */
using System;

using CyreTro.Os.App;
using Newtonsoft.Json;

namespace telreRen
{
    public class JsonSerializer<TInterface, TImpl> : ISerializer<TInterface, String>
        where TImpl : class, TInterface
    {
        public JsonSerializer(ITagManager aTagManager)
        {
            MediaDatumJsonConverter.TagManager = aTagManager;
        }
        				
        public TInterface Deserialize(String aBlob)
        {
            return JsonConvert.DeserializeObject<TImpl>(aBlob);
        }
        
        public String Serialize(TInterface aObject)
        {
            return JsonConvert.SerializeObject(aObject);
        }
   }
}
