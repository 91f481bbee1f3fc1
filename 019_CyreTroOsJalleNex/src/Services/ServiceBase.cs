/*
 * Base for device-service style classes, holding a ServiceConfiguration and preparing its shared
 * HttpClient with a Bearer authorization header, failing with InvalidTokenException when there is
 * no token, which the device listeners treat as a cue to renew.
 */
namespace CyreTro.Os.JalleNex.Services
{
    using System.Net.Http.Headers;

    using CyreTro.Os.JalleNex.Authentication;

    public class ServiceBase : IService
    {
        public ServiceConfiguration configuration { get; private set; }

        public ServiceBase(ServiceConfiguration configuration)
        {
            this.configuration = configuration;
        }


        protected virtual System.Net.Http.HttpClient ConfigureHttpClient()
        {
            var client = configuration.HttpClient;

            // A null or empty token throws before any request is made.
            if (string.IsNullOrEmpty(configuration.BearerToken))
            {
                throw new InvalidTokenException();
            }

            // This sets the default headers of the client from the configuration, so it affects
            // every request sent through that client instance.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", configuration.BearerToken);
            return client;
        }
    }
}
