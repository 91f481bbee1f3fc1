/*
 * Adapts MvvmCross's JSON converter and text serializer interfaces to SupportJsonSerialization,
 * forwarding every serialize and deserialize call to it.
 */
using System;
using MvvmCross.Platform.Platform;
using CyreTro.Os.App;
using System.IO;

namespace Kazoo.Core.Helpers
{
    public class KazooMvxJsonConverter : IMvxJsonConverter, IMvxTextSerializer
    {
        public KazooMvxJsonConverter()
        {

        }

        public T DeserializeObject<T>(Stream stream)
        {
            // The whole stream is read to text and passed to the string overload; disposing the
            // reader also closes the caller's stream.
            using (var reader = new StreamReader(stream))
            {
                return DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        public T DeserializeObject<T>(string inputText)
        {
            return SupportJsonSerialization.Deserialize<T>(inputText);
        }

        public object DeserializeObject(Type type, string inputText)
        {
            return SupportJsonSerialization.Deserialize(inputText, type);
        }

        public string SerializeObject(object toSerialise)
        {
            return SupportJsonSerialization.Serialize(toSerialise, false);
        }
    }
}
