/*
 * Declares the REST executor, which runs an IRestRequest with cancellation and returns a plain,
 * raw-stream or typed response; checkResponseStatus defaults to true, and logging can be toggled.
 * EParameterType tags each request parameter by where it is placed in the request.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public enum EParameterType
    {
        UrlSegment,
        QueryString,
        RequestBody,
        Header,
        RequestBodyJson
    }

    public interface IRawRestResponse : IRestResponse
    {
        /// <summary>
        /// Gives the unparsed response body as a stream, for callers that read it themselves.
        /// </summary>
        Stream Body { get; }
    }

    public interface IRestApi
        : IDisposable
    {
        void Log(string aMessage);
        bool LoggingEnabled { get; set; }

        Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true);
        Task<IRawRestResponse> ExecuteRaw(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true);
        Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true);
    }
}
