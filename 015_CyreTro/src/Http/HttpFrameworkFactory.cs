/*
 * Builds IHttpFramework instances by passing the request handler and connection limit, and a port
 * when one is given, straight to HttpFramework's constructor; the two Create overloads differ only
 * in that port.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Http
{
    public class HttpFrameworkFactory : IHttpFrameworkFactory
    {
        #region IHttpFrameworkFactory Members

        public IHttpFramework Create(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections)
        {
            return new HttpFramework(aRequestHandler, aMaxConnections);
        }

        public IHttpFramework Create(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections, uint aPort)
        {
            return new HttpFramework(aRequestHandler, aMaxConnections, aPort);
        }

        #endregion
    }
}
