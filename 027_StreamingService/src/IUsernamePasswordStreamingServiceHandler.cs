using System;
using System.Threading.Tasks;

namespace StreamingService
{
    /// <summary>
    /// Signs a username and password service in and out.
    /// </summary>
    public interface IUsernamePasswordStreamingServiceHandler
    {
        IObservable<string> CurrentUsername { get; }
        IObservable<EUsernamePasswordLoginState> State { get; }
        Task Logout();
        Task Relogin();
        Task<bool> Login(string username, string password, bool verifyFirst = true);
        Task<bool> Verify(string username, string password);
    }
}
