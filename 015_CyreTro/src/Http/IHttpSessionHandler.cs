/*
 * Contract for processing one request and reporting completion through a callback.
 */
using System;
using System.Threading;

namespace CyreTro.Http
{
    internal interface IHttpSessionHandler
    {
        void Process(IHttpRx aRequest, IHttpTxHandler aResponseHandler, CancellationToken aCancellationToken, Action aCallback);
    }
}
