/*
 * Request-side contracts. IHttpRx exposes the parsed request line, headers and body stream, plus
 * the same Join/Close completion pattern as the response handler. IHttpRxParser delivers each
 * parsed request through a callback.
 */
using System.Collections.Generic;
using System.IO;

namespace CyreTro.Http
{
    interface IHttpRx
    {
        string Method
        {
            get;
        }
        string Path
        {
            get;
        }
        string Query
        {
            get;
        }
        string Protocol
        {
            get;
        }
        IDictionary<string, string[]> Headers
        {
            get;
        }
        Stream Stream
        {
            get;
        }

        void Join(System.Action aCallback);
        void Close();
    }

    interface IHttpRxParser
    {
        void Read(System.Action<IHttpRx> aCallback);
    }

    interface IHttpRxStream
    {
        void StreamClose();
    }
}
