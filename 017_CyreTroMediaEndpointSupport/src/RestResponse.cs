/*
 * Response objects returned by RestApi: a status code and reason phrase, optionally with the raw
 * body stream or a deserialized value of type T. WasSuccess counts any 2xx code as success, so 202
 * gives true here even though RestApi's status check would have thrown for it.
 */
using System.IO;
using System.Net;

namespace CyreTro.MediaEndpoint.Support
{
    class RestResponse : IRestResponse
    {
        public RestResponse(HttpStatusCode statusCode, string reasonPhrase)
        {
            this.StatusCode = statusCode;
            this.ReasonPhrase = reasonPhrase;
        }

        public bool WasSuccess
        {
            get { return ((int)this.StatusCode) >= 200 && ((int)this.StatusCode) < 300; }
        }

        public string ReasonPhrase { get; private set; }
        public System.Net.HttpStatusCode StatusCode { get; private set; }
    }

    class RawRestResponse : RestResponse, IRawRestResponse
    {
        public RawRestResponse(System.Net.HttpStatusCode statusCode, string reasonPhrase, Stream body)
            : base(statusCode, reasonPhrase)
        {
            Body = body;
        }

        public Stream Body { get; private set; }
    }

    class RestResponse<T> : RestResponse, IRestResponse<T>
    {
        public RestResponse(HttpStatusCode statusCode, string reasonPhrase, T data)
            : base(statusCode, reasonPhrase)
        {
            this.Data = data;
        }

        public T Data { get; private set; }
    }
}
