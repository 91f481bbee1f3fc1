using System;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// A streaming service as the app sees it: its state with a status text, the signed-in user,
    /// its login handler and, once signed in, its media endpoint (null otherwise).
    /// </summary>
    public interface IStreamingService
    {
        string ServiceId { get; }
        IObservable<IProxyMediaEndpoint> Endpoint { get; }
        IObservable<StreamingServiceStateCollection> CombinedState { get; }
        IObservable<EPreferredLoginMethod> PreferredLoginMethod { get; }
        IObservable<bool> SupportsUsernamePasswordLogin { get; }
        IObservable<string> CurrentUsername { get; }
        IOAuthStreamingServiceHandler OAuthHandler { get; }
        IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler { get; }
        Task Logout();
    }
}
