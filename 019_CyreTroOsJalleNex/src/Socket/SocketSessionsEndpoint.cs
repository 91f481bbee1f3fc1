/*
 * HTTP client for the socket session service: Connect posts to create a session and returns its
 * links, and Renew puts to an existing session URI. Both send a versioned vendor JSON Accept
 * header and the bearer token, read the whole body, and map 401 or 403 to InvalidTokenException
 * and any other non-success status to EndpointException. Callers depend on that split, because
 * only InvalidTokenException makes them request a token renewal.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.Socket
{
    public class SocketSessionsEndpoint : ISocketSessionsEndpoint
    {
	    private readonly ILog log;
        private readonly IHttpClientFactory httpClientFactory;

        public SocketSessionsEndpoint(
	        ILog log,
            IHttpClientFactory httpClientFactory)
        {
	        this.log = log;
            this.httpClientFactory = httpClientFactory;
        }
        
        public async Task<SocketSessionsConnectResponse> Connect(
	        Uri endpoint,
	        string bearerToken,
	        CancellationToken cancellationToken)
        {
	        HttpClient client = this.httpClientFactory.CreateClient();
	        var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            // The media type is sent with a Version=1 parameter.
            var header = new MediaTypeWithQualityHeaderValue("application/vnd.peldevio.session+json");
            header.Parameters.Add(new NameValueHeaderValue("Version", "1"));
            client.DefaultRequestHeaders.Accept.Add(header);
            client.DefaultRequestHeaders.Authorization =
	            new AuthenticationHeaderValue("Bearer", bearerToken);

            this.log.With(nameof(SocketSessionsEndpoint), nameof(Connect)).Write($"Request: {endpoint}");
            
            HttpResponseMessage response = await client.SendAsync(request, cancellationToken);
            // Cancellation is rechecked after the send and again after opening the body, so a
            // cancelled caller gets OperationCanceledException rather than a parsed reply.
            cancellationToken.ThrowIfCancellationRequested();
			
            using (Stream stream = await response.Content.ReadAsStreamAsync())
            {
	            cancellationToken.ThrowIfCancellationRequested();
	            using (var reader = new StreamReader(stream))
	            {
		            string responseString = reader.ReadToEnd();

		            this.log.With(nameof(SocketSessionsEndpoint), nameof(Connect))
			            .Write($"Response {response.StatusCode}");
		            
		            // The body is parsed only on success; a reply without a links array leaves
		            // Endpoints null.
		            if (response.IsSuccessStatusCode)
		            {
			            return JsonConvert.DeserializeObject<SocketSessionsConnectResponse>(responseString);
		            }

		            // Both 401 and 403 count as a rejected bearer token.
		            if (response.StatusCode == HttpStatusCode.Forbidden
		                || response.StatusCode == HttpStatusCode.Unauthorized)
		            {
			            throw new InvalidTokenException();
		            }

		            throw new EndpointException($"SocketSessionsEndpoint: Connect failed.", response);
	            }
            }
        }
        
        /// <summary>
        /// Same flow as Connect, using PUT to the session's own URI; SocketSessionManager awaits
        /// the call but ignores the parsed reply.
        /// </summary>
        public async Task<SocketSessionsRenewResponse> Renew(
	        Uri endpoint,
	        string bearerToken,
	        CancellationToken cancellationToken)
        {
	        HttpClient client = this.httpClientFactory.CreateClient();
	        var request = new HttpRequestMessage(HttpMethod.Put, endpoint);
            var header = new MediaTypeWithQualityHeaderValue("application/vnd.peldevio.session+json");
            header.Parameters.Add(new NameValueHeaderValue("Version", "1"));
            client.DefaultRequestHeaders.Accept.Add(header);
            client.DefaultRequestHeaders.Authorization =
	            new AuthenticationHeaderValue("Bearer", bearerToken);

			this.log.With(nameof(SocketSessionsEndpoint), nameof(Renew)).Write($"Request: {endpoint}");
			
            HttpResponseMessage response = await client.SendAsync(request, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
			
            using (Stream stream = await response.Content.ReadAsStreamAsync())
            {
	            cancellationToken.ThrowIfCancellationRequested();
	            using (var reader = new StreamReader(stream))
	            {
		            string responseString = reader.ReadToEnd();

		            this.log.With(nameof(SocketSessionsEndpoint), nameof(Renew))
			            .Write($"Response {response.StatusCode}");
		            
		            if (response.IsSuccessStatusCode)
		            {
			            return JsonConvert.DeserializeObject<SocketSessionsRenewResponse>(responseString);
		            }

		            if (response.StatusCode == HttpStatusCode.Forbidden
		                || response.StatusCode == HttpStatusCode.Unauthorized)
		            {
			            throw new InvalidTokenException();
		            }

		            throw new EndpointException($"SocketSessionsEndpoint: Renew failed.", response);
	            }
            }
        }
    }
}
