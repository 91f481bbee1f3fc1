using System.Collections.Generic;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// A request in an OWIN environment: read its body, then send one reply.
    /// </summary>
    public class HttpRequest
    {
        private readonly IHttpEnvironment iEnvironment;

        public HttpRequest(IDictionary<string, object> aEnvironment)
        {
            iEnvironment = new HttpEnvironment(aEnvironment);
        }

        public Stream RequestBody
        {
            get
            {
                return iEnvironment.RequestBody();
            }
        }

        /// <summary>
        /// Sends aBody as the whole response body, with its length and aContentType.
        /// </summary>
        public void Send(byte[] aBody, string aContentType)
        {
            IDictionary<string, string[]> headers = iEnvironment.ResponseHeaders();
            headers["Content-Length"] = new string[] { aBody.Length.ToString() };
            headers["Content-Type"] = new string[] { aContentType };
            iEnvironment.ResponseBody().Write(aBody, 0, aBody.Length);
        }
    }
}
