/*
 * Maps the status block of an Echo Nest reply; ToString joins the enum name and message, for
 * example "eInvalidParameter: " followed by the message.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("status")]
    public class Status
    {
        [XmlElement("version")]
        public string Version;
        [XmlElement("code")]
        public EStatusCode Code;
        [XmlElement("message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return Code.ToString() + ": " + Message;
        }
    }
}
