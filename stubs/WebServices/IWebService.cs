// Stand-in web services: one outside web service, served under its own path prefix.
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// One stand-in web service. The host creates one of each class that implements this
    /// (with a constructor taking <see cref="WebServicesData"/>, or none) and maps its routes.
    /// </summary>
    public interface IWebService
    {
        /// <summary>The path prefix its routes live under, e.g. "qobuz".</summary>
        string Prefix { get; }

        /// <summary>Maps the service's routes on the group for its prefix.</summary>
        void Map(IEndpointRouteBuilder aRoutes);
    }
}
