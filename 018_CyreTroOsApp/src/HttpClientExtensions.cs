using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyreTro.Os.App
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// GETs the uri (relative to the client's BaseAddress, if it has one) and reads the body
        /// into a T with the deserialiser, Newtonsoft JSON when none is given. aPrepareRequest may
        /// add headers before the request is sent. A status other than 2xx faults the task with
        /// HttpRequestException.
        /// </summary>
        public static async Task<T> GetObjectFrom<T>(this HttpClient aClient, string aUri, CancellationToken aCancellationToken, Func<string, T> aDeserialise = null, Action<HttpRequestMessage> aPrepareRequest = null)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, aUri))
            {
                aPrepareRequest?.Invoke(request);
                using (HttpResponseMessage response = await aClient.SendAsync(request, aCancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    string body = await response.Content.ReadAsStringAsync(aCancellationToken).ConfigureAwait(false);
                    return (aDeserialise ?? NewtonsoftDeserializeJson<T>)(body);
                }
            }
        }

        public static T NewtonsoftDeserializeJson<T>(string aJson)
        {
            return JsonConvert.DeserializeObject<T>(aJson);
        }
    }
}
