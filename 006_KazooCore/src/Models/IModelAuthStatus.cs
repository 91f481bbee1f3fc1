/*
 * Pairs an authentication status with a URI.
 */
using CyreTro.Os.JalleNex.Authentication;

namespace Kazoo.Core.Models
{
    public interface IModelAuthStatus
    {
        IAuthenticationStatus AuthStatus { get; }
        string Uri { get; }
    }
}
