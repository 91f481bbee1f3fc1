using System;
using System.Collections.Generic;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// One response. The status line and headers go out with the first write to Stream, or when
    /// the response closes.
    /// </summary>
    public interface IHttpTxHandler
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        string Protocol { get; set; }
        IDictionary<string, string[]> Headers { get; }
        Stream Stream { get; }

        /// <summary>
        /// Runs aCallback once this response has closed and all before it on the connection have.
        /// </summary>
        void Join(Action aCallback);
    }
}
