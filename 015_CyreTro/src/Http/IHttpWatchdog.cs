using System;
using System.Threading.Tasks;

namespace CyreTro.Http
{
    /// <summary>
    /// Checks that an HTTP server still answers by fetching a page that it serves itself.
    /// </summary>
    public interface IHttpWatchdog : IDisposable
    {
        void Start();
        void Stop();

        /// <summary>
        /// Serves the watchdog page; gives null for any other path.
        /// </summary>
        Task HandleRequest(IHttpEnvironment aEnvironment);
    }
}
