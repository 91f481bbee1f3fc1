using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Http
{
    /// <summary>
    /// Creates an HTTP framework that passes each request, as an OWIN environment dictionary, to
    /// aRequestHandler.
    /// </summary>
    public interface IHttpFrameworkFactory
    {
        IHttpFramework Create(Func<IDictionary<string, object>, Task> aRequestHandler, uint aMaxConnections);
    }
}
