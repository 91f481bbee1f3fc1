/*
 * Maps the numeric status code text in an Echo Nest response onto named values; eUnknown is -1, so
 * each following member's number equals its code.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    public enum EStatusCode
    {
        [XmlEnum("-1")]
        eUnknown = -1,
        [XmlEnum("0")]
        eSuccess,
        [XmlEnum("1")]
        eInvalidApiKey,
        [XmlEnum("2")]
        eMethodAccessDenied,
        [XmlEnum("3")]
        eRateLimitExceeded,
        [XmlEnum("4")]
        eMissingParameter,
        [XmlEnum("5")]
        eInvalidParameter,
    }
}
