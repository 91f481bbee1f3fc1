/*
 * Maps a last.fm error element: the code attribute becomes a named value and the element text
 * becomes Message.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    /// <summary>
    /// Members take default numbers from zero, so an enum's numeric value differs from its code
    /// text; eInvalidService is 0 but reads "2". Code text with no listed member, such as 19 or 28,
    /// makes XmlSerializer throw, which BaseQuery turns into a null response.
    /// </summary>
    public enum EErrorCode
    {
        [XmlEnum("2")]
        eInvalidService,
        [XmlEnum("3")]
        eInvalidMethod,
        [XmlEnum("4")]
        eAuthenticationFailed,
        [XmlEnum("5")]
        eInvalidFormat,
        [XmlEnum("6")]
        eInvalidParameters,
        [XmlEnum("7")]
        eInvalidResourceSpecified,
        [XmlEnum("8")]
        eOperationFailed,
        [XmlEnum("9")]
        eInvalidSessionKey,
        [XmlEnum("10")]
        eInvalidAPIKey,
        [XmlEnum("11")]
        eServiceOffline,
        [XmlEnum("12")]
        eSubscribersOnly,
        [XmlEnum("13")]
        eInvalidMethodSignature,
        [XmlEnum("14")]
        eUnauthorizedToken,
        [XmlEnum("15")]
        eItemNotAvailableForStreaming,
        [XmlEnum("16")]
        eServiceUnavailable,
        [XmlEnum("17")]
        eUserLoginRequired,
        [XmlEnum("18")]
        eUserTrialExpired,
        // 19 is unallocated
        [XmlEnum("20")]
        eNotEnoughContent,
        [XmlEnum("21")]
        eNotEnoughMembers,
        [XmlEnum("22")]
        eNotEnoughFans,
        [XmlEnum("23")]
        eNotEnoughNeighbours,
        [XmlEnum("24")]
        eNoPeakRadio,
        [XmlEnum("25")]
        eRadioNotFound,
        [XmlEnum("26")]
        eAPIKeySuspended,
        [XmlEnum("27")]
        eDeprecated,
        // 28 reserved
        [XmlEnum("29")]
        eRateLimitExceeded
    }

    public class Error
    {
        [XmlAttribute("code")]
        public EErrorCode Code;
        [XmlText]
        public string Message;

        /// <summary>
        /// Uses the member name, giving for example "eInvalidParameters: " followed by the message.
        /// </summary>
        public override string ToString()
        {
            return Code.ToString() + ": " + Message;
        }
    }
}
