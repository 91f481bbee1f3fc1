/*
 * Options for creating a session: a base URI taken from kBaseUri and an application token.
 */
namespace CyreTro.TuneIn
{
    public class TuneInSessionOptions
    {
        public string BaseUri { get; set; }
        public string ApplicationToken { get; set; }

        public TuneInSessionOptions(string aApplicationToken)
        {
            BaseUri = kBaseUri;
            ApplicationToken = aApplicationToken;
        }

        /// <summary>
        /// Public and not readonly; the constructor copies its current value, so a change affects
        /// only options created afterwards.
        /// </summary>
        public static string kBaseUri = "https://opml.radiotime.com";
    }
}
