/*
 * Declares the login contract for a streaming service: an authenticator's Login yields credentials
 * of its own type T, while Logout accepts any credentials object.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceCredentials
    {
        bool IsAuthenticated { get; }
    }

    public interface IStreamingServiceAuthenticator<T>
        where T : IStreamingServiceCredentials
    {
        Task<T> Login(CancellationToken aCancellationToken);

        Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken);
    }
}
