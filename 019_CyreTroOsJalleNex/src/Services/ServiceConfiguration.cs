/*
 * Immutable bundle of the HttpClient, bearer token and optional base URL that a service is built
 * from; the two-argument constructor leaves BaseUrl null.
 */
namespace CyreTro.Os.JalleNex.Services
{
    using System.Net.Http;

    public class ServiceConfiguration
    {
        public ServiceConfiguration(HttpClient httpClient, string bearerToken)
        {
            this.BearerToken = bearerToken;
            this.HttpClient = httpClient;
        }

        public ServiceConfiguration(HttpClient httpClient, string bearerToken, string baseUrl) : this(httpClient, bearerToken)
        {
            this.BaseUrl = baseUrl;
        }

        public string BaseUrl { get; private set; }
        public string BearerToken { get; private set; }
        public HttpClient HttpClient { get; private set; }
    }
}
