/*
 * Describes the outcome of a REST call as a success flag, status code and reason phrase, with a
 * typed variant that adds the parsed Data.
 */
using System.Net;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IRestResponse
    {
        bool WasSuccess { get; }
        string ReasonPhrase { get; }
        HttpStatusCode StatusCode { get; }
    }

    public interface IRestResponse<T>
        : IRestResponse
    {
        T Data { get; }
    }
}
