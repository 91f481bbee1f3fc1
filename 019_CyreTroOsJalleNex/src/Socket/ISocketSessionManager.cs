using System;

namespace CyreTro.Os.JalleNex.Socket
{
    /// <summary>
    /// Publishes the socket endpoint of the current session (empty when there is none), and gets a
    /// new session when told the socket could not connect.
    /// </summary>
    internal interface ISocketSessionManager
    {
        IObservable<string> SessionEndpoint { get; }
        void NotifyFailed();
    }
}
