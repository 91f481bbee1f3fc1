/*
 * Verifies a username and password pair asynchronously, yielding true or false, and must be
 * disposed.
 */
using System;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public interface ICredentialsVerifier
        : IDisposable
    {
        Task<bool> Verify(string username, string password);
    }
}
