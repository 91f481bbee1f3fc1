/*
 * Dispatches a request by its first path segment. A registered handler receives the environment
 * with that segment skipped; otherwise the default handler receives it unchanged. Handlers can
 * themselves be routers, so nested labels consume the path one segment at a time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;

namespace CyreTro.Http
{
    public class HttpRouter
    {
        private readonly Func<IHttpEnvironment, Task> iDefault;
        private readonly Dictionary<string, Func<IHttpEnvironment, Task>> iRoutes;

        /// <summary>
        /// The default handler returns a null Task.
        /// </summary>
        public HttpRouter() : this(e => null)
        {
        }

        public HttpRouter(Func<IHttpEnvironment, Task> aDefault)
        {
            iDefault = aDefault;
            iRoutes = new Dictionary<string, Func<IHttpEnvironment, Task>>();
        }

        /// <summary>
        /// Labels match case-sensitively, and adding the same label twice throws ArgumentException.
        /// </summary>
        public void Add(string aLabel, Func<IHttpEnvironment, Task> aHandler)
        {
            iRoutes.Add(aLabel, aHandler);
        }

        public Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            if (aEnvironment.Path.Any())
            {
                string next = aEnvironment.Path.First();
                Func<IHttpEnvironment, Task> handler;
                if (iRoutes.TryGetValue(next, out handler))
                {
                    return handler(aEnvironment.Skip());
                }
            }
            return iDefault(aEnvironment);
        }

        public Task HandleRequest(IDictionary<string, object> aEnvironment)
        {
            return HandleRequest(new HttpEnvironment(aEnvironment));
        }
    }
}
