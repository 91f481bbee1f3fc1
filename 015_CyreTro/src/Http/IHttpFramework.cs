using System;

namespace CyreTro.Http
{
    /// <summary>
    /// An HTTP server that runs one request handler. Changing Port or Address once started makes
    /// it listen again there.
    /// </summary>
    public interface IHttpFramework : IDisposable
    {
        uint Port { get; set; }

        /// <summary>
        /// The address listened on; null means every address.
        /// </summary>
        string Address { get; set; }

        void Start();
    }
}
