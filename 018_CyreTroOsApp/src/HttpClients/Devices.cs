/*
 * Calls the cloud devices endpoint through an HttpClient from ServiceBase's ConfigureHttpClient.
 * Both public calls go through Send, which builds the URL, sends the request and reads the body
 * whatever the status. Send then either returns the body or turns the failure into an exception,
 * and GetAsync parses a returned body as a JSON array of AssociatedDevice.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyreTro.Os.JalleNex;
using CyreTro.Os.JalleNex.Authentication;
using CyreTro.Os.JalleNex.Services;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// The cloud's devices endpoint: GET {BaseUrl}/devices lists the account's devices, DELETE
    /// {BaseUrl}/devices/{category}/{serialNumber} unlinks one. A refused token gives
    /// InvalidTokenException, any other failure EndpointException.
    /// </summary>
    public class Devices : ServiceBase, IDevices
    {
        public Devices(ServiceConfiguration configuration)
            : base(configuration)
        {
        }

        public async Task<ICollection<AssociatedDevice>> GetAsync(CancellationToken cancellationToken)
        {
            string body = await Send(HttpMethod.Get, "/devices", cancellationToken);
            return JsonConvert.DeserializeObject<List<AssociatedDevice>>(body);
        }

        public Task DeleteDevicesAsync(Category2 category, string serialNumber)
        {
            // The category's enum name is lowercased and the serial number escaped, so a serial "A
            // B/1" becomes "A%20B%2F1" and stays one path segment. CancellationToken.None means
            // this call cannot be cancelled.
            return Send(HttpMethod.Delete, $"/devices/{category.ToString().ToLowerInvariant()}/{Uri.EscapeDataString(serialNumber)}", CancellationToken.None);
        }

        private async Task<string> Send(HttpMethod method, string path, CancellationToken cancellationToken)
        {
            HttpClient client = ConfigureHttpClient();
            // A trailing slash on BaseUrl is removed first, so joining it with a path that starts
            // with a slash never produces a double slash.
            var request = new HttpRequestMessage(method, configuration.BaseUrl?.TrimEnd('/') + path);
            using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
            {
                string body = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    return body;
                }
                // Only 401 and 403 count as a refused token; every other failing status carries
                // the response in an EndpointException.
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new InvalidTokenException();
                }
                throw new EndpointException($"Devices: {method} {path} failed.", response);
            }
        }
    }
}
