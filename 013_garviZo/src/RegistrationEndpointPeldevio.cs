/*
 * Sends registration traffic over HTTP to two configurable addresses. Post serialises a JSON
 * query, sends it to the service address with the JSON headers from HttpHelper, and parses the
 * reply. RemindMeLater builds a form body from the product serial numbers and install id and posts
 * it synchronously to the registration address. SetEndpoints can swap both addresses, and each
 * call reads the fields at the moment it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace garviZo
{
    public class RegistrationEndpointPeldevio : IRegistrationEndpoint
    {
        private readonly string iProduct;
        private readonly string iVersion;
        private readonly string iPlatform;
        private readonly ILog iLog;
        
        private string serviceEndpoint;
        private string registrationEndpoint;

        public RegistrationEndpointPeldevio(string aProduct, string aVersion, string aPlatform, string serviceEndpoint, string registrationEndpoint, ILog alog)
        {
            iProduct = aProduct;
            iVersion = aVersion;
            iPlatform = aPlatform;
            this.serviceEndpoint = serviceEndpoint;
            this.registrationEndpoint = registrationEndpoint;
            this.iLog = alog;
        }

        public void SetEndpoints(string serviceEndpoint, string registrationEndpoint)
        {
            this.serviceEndpoint     = serviceEndpoint;
            this.registrationEndpoint = registrationEndpoint;
        }

        public async Task<JsonValue> Post(JsonValue aValue)
        {
            var jsonString = aValue.Serialise();
            iLog.Write("Registration contact request JSON: {0}", jsonString);
            
            // generate content
            var content = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(jsonString));

            HttpClient client = new HttpClient();
            HttpHelper.AppendUserAgentHeaders(client, iProduct, iVersion, iPlatform);
            HttpHelper.AppendServiceHeaders(client, content);

            // A transport failure faults the returned task; the status code is not inspected, and
            // the body is parsed as JSON whatever the status.
            var response = await client.PostAsync(serviceEndpoint, content);

            using (var stream = await response.Content.ReadAsStreamAsync())
            using (var reader = new StreamReader(stream))
            {
                var responseJson = JsonParser.Parse(reader.ReadToEnd());
                iLog.Write("Registration contact response JSON: {0}", responseJson.Serialise());
                return responseJson;
            }
        }

        public bool RemindMeLater(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId)
        {
            try
            {
                // With redirects disabled a 3xx reply comes back as it is, and since
                // IsSuccessStatusCode covers only 200-299, a redirect counts as failure.
                HttpClient client = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false });
                HttpHelper.AppendUserAgentHeaders(client, iProduct, iVersion, iPlatform);

                var requestContent = GenerateRequestContent(aRegistrations, aInstallId);
                iLog.Write("Registration RemindMeLater URL: {0}", registrationEndpoint);
                iLog.Write("Registration RemindMeLater request content: {0}", System.Text.Encoding.UTF8.GetString(requestContent, 0, requestContent.Length));
                var requestHttpContent = new ByteArrayContent(requestContent);
                HttpHelper.AppendFormHeaders(client, requestHttpContent);

                // GetAwaiter().GetResult() blocks the caller and rethrows the first exception
                // unwrapped, so an HttpRequestException reaches the catch below rather than
                // arriving inside an AggregateException.
                var response = client.PostAsync(registrationEndpoint, requestHttpContent).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    iLog.Write("Registration: RemindMeLater returned failure code: {0}", response.StatusCode, response.ReasonPhrase);
                }
                return response.IsSuccessStatusCode;
            }
            catch (WebException e)
            {
                iLog.Write("Registration: exception during RemindMeLater:");
                iLog.Write(e.ToString());
            }
            catch (HttpRequestException e)
            {
                iLog.Write("Registration: exception during RemindMeLater:");
                iLog.Write(e.ToString());
            }
            // Reached only after a caught WebException or HttpRequestException; other exceptions
            // propagate to the caller.
            return false;
        }

        /// <summary>
        /// Builds the form body in this order: the flag, one SerialNumbers pair per product, then
        /// the install id. Products "A1" and "B2" with install id "X" give
        /// "MaybeLater=True&amp;SerialNumbers=A1&amp;SerialNumbers=B2&amp;InstallId=X". No products
        /// give "MaybeLater=True&amp;&amp;InstallId=X", and a blank install id drops the last part.
        /// </summary>
        private static byte[] GenerateRequestContent(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId)
        {
            var maybeLater =
                System.Text.Encoding.UTF8.GetBytes("MaybeLater=True&");

            var sn = System.Text.Encoding.UTF8.GetBytes(
                string.Join("&", aRegistrations.Select(x => 
                    string.Format("SerialNumbers={0}", x.ProductId))));

            var installId = new byte[0];
            if (!string.IsNullOrWhiteSpace(aInstallId))
            {
                installId = System.Text.Encoding.UTF8.GetBytes(string.Format("&InstallId={0}", aInstallId));
            }

            byte[] content;
            using (var stream = new MemoryStream())
            {
                stream.Write(maybeLater, 0, maybeLater.Length);
                stream.Write(sn, 0, sn.Length);
                stream.Write(installId, 0, installId.Length);
                content = stream.ToArray();
            }

            return content;
        }
    }
}
