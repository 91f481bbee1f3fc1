using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace Kazoo.Tests
{
    /// <summary>
    /// Keeps the tests on this machine: the app's built-in outside addresses (its cloud endpoints,
    /// the news feed) go through a proxy on 127.0.0.1 that nothing serves, so they fail at once,
    /// unresolved; loopback addresses (the stand-ins) are reached directly.
    /// </summary>
    static class LoopbackOnly
    {
        [ModuleInitializer]
        internal static void Init()
        {
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9") { BypassProxyOnLocal = true };
        }
    }
}
