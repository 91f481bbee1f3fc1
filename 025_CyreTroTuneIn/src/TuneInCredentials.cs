/*
 * Holds an account's username, password, authenticated flag and access token, plus a fixed locale
 * that sessions attach to each request. The access token is read from and written to JSON under
 * the name partnerId, the same query name the session sends it under.
 */
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
    public class TuneInCredentials : IStreamingServiceCredentials
    {
        private const string kTuneInLocale = "enGB"; 

        public bool IsAuthenticated
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "partnerId")]
        public string AccessToken
        {
            get;
            set;
        }

        public string Username
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public string Locale
        {
            get { return kTuneInLocale; }
        }
    }
}
