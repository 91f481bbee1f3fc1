/*
 * Converts objects to and from XML strings with XmlSerializer, building a new serializer for each
 * call.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CyreTro.Os.Exakt
{
    public static class XmlSerialiser
    {
        public static string Serialise<T>(T aObj)
        {
            var serialiser = new XmlSerializer(typeof(T));

            var outputNamespace = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the default xsi and xsd
            // namespace declarations off the root element.
            outputNamespace.Add("", "");

            var serialisationOutput = new StringBuilder();


            // The output has no leading XML declaration; it starts directly with the root element.
            var serialisationSettings = new XmlWriterSettings { OmitXmlDeclaration = true };
            using (var xmlWriter = XmlWriter.Create(serialisationOutput, serialisationSettings))
            {
                serialiser.Serialize(xmlWriter, aObj, outputNamespace);
                return serialisationOutput.ToString();
            }
        }

        public static T Deserialise<T>(string aXml)
        {
            var serialiser = new XmlSerializer(typeof(T));

            // DTDs are rejected and no external resources are resolved, so input that carries a
            // DOCTYPE makes the read throw instead of expanding entities.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(new StringReader(aXml), readerSettings))
            {
                return (T)serialiser.Deserialize(xmlReader);
            }
        }
    }
}
