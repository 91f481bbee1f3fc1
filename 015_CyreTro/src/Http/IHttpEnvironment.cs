using System.Collections.Generic;

namespace CyreTro.Http
{
    /// <summary>
    /// An OWIN environment with the request path as decoded segments. The typed accessors are in
    /// HttpEnvironmentExtensions.
    /// </summary>
    public interface IHttpEnvironment
    {
        IEnumerable<string> Path { get; }

        /// <summary>
        /// An OWIN key's value; a null key gives the whole environment dictionary.
        /// </summary>
        object this[string aKey] { get; set; }
    }
}
