/*
 * Declares an authenticated session that executes REST requests, plus factories that create
 * sessions or media endpoints asynchronously, reporting either the result or an exception through
 * separate callbacks instead of returning tasks.
 */
using System.Threading;
using System.Threading.Tasks;
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceSession
    {
        bool IsAuthenticated { get; }
        
        Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken);
        Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken);
    }

    public interface IStreamingServiceSessionFactory
    {
        void Create(Action<IStreamingServiceSession> aSuccess, Action<Exception> aFailure);
    }

    public interface IStreamingServiceMediaEndpointFactory
    {
        void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError);
    }
}
