using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using meldaTo;

using CyreTro.MediaEndpoint.Support;

using Ralvivel.Objects;

namespace Ralvivel
{
    /// <summary>
    /// Sends signed requests to the service and reads each reply, whatever its status, as a
    /// RalvivelObject. The Authorization header carries the device, the time, the access token
    /// (empty before login) and an HMAC-SHA256 of "method\ndevice\ntime\ntoken" made with the
    /// partner secret. Disposing it disposes the REST api it was given.
    /// </summary>
    public sealed class RalvivelRestApi : IDisposable
    {
        private readonly IRestApi api;
        private readonly string secret;
        private readonly ILog log;

        /// <summary>
        /// Seconds to add to the local clock to get the server's, learnt from the access token.
        /// </summary>
        private long clockOffset;

        public RalvivelRestApi(IRestApi api, string secret, RalvivelDeviceDescription device, ILog log)
        {
            this.api = api;
            this.secret = secret;
            this.log = log;
            Device = device;
        }

        public RalvivelDeviceDescription Device { get; }

        internal string AccessToken { get; private set; }

        /// <summary>
        /// Null clears the token, as after a logout.
        /// </summary>
        internal void SetAccessToken(AccessToken token)
        {
            AccessToken = token?.Value;
            if (token != null)
                clockOffset = token.ServerTimestamp - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        internal async Task<IRalvivelObject> Execute(IRestRequest request, CancellationToken cancellationToken)
        {
            Sign(request);
            var response = await api.ExecuteRaw(request, cancellationToken, false);
            using (var reader = new StreamReader(response.Body))
            {
                var reply = RalvivelObject.LoadFromJson(JToken.Parse(await reader.ReadToEndAsync()));
                if (reply.Is(ERalvivelObjectType.Error))
                    log.With("RalvivelRestApi", "Execute").Write("{0} {1}: {2}", request.Url, response.StatusCode, reply.AsError().Message);
                return reply;
            }
        }

        private void Sign(IRestRequest request)
        {
            request.RemovePreviousSignature();
            var time = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + clockOffset).ToString();
            var token = AccessToken ?? string.Empty;
            request.AddHeader("Authorization",
                $"Ralvivel device=\"{Device.DeviceId}\", app=\"{Device.Name}/{Device.Version}\", lang=\"{string.Join(",", Device.Languages)}\", " +
                $"time=\"{time}\", token=\"{token}\", signature=\"{Signature(secret, request.Method.ToString(), Device.DeviceId, time, token)}\"");
        }

        internal static string Signature(string secret, string method, string deviceId, string time, string token)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", method, deviceId, time, token))));
            }
        }

        public void Dispose()
        {
            api.Dispose();
        }
    }
}
