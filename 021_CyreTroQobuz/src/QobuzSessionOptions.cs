/*
 * Carries a base address, which starts at the default API root, and an application token; both can
 * be changed after construction.
 */
namespace CyreTro.Qobuz
{
    public class QobuzSessionOptions
    {
        public const string kDefaultBaseUri = "https://www.qobuz.com/api.json/0.2/";

        public QobuzSessionOptions(string aApplicationToken)
        {
            BaseUri = kDefaultBaseUri;
            ApplicationToken = aApplicationToken;
        }

        public string BaseUri { get; set; }
        public string ApplicationToken { get; set; }
    }
}
