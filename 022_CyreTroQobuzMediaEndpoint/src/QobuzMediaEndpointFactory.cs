using System;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// Logs in through the authenticator, then builds the endpoint over a session with those
    /// credentials; the session logs in again by itself when the service refuses its token.
    /// </summary>
    public class QobuzMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly IStreamingServiceAuthenticator<QobuzCredentials> iAuthenticator;
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iThread;
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly ILog iLog;
        private readonly IRestApi iRestApi;
        private readonly QobuzSessionOptions iOptions;

        public QobuzMediaEndpointFactory(IStreamingServiceAuthenticator<QobuzCredentials> aAuthenticator, ITagManager aTagManager, IWatchableThread aThread, Func<string[], ILocalisation> aLocalisation, ILog aLog, IRestApi aRestApi, QobuzSessionOptions aOptions)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iThread = aThread;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iRestApi = aRestApi;
            iOptions = aOptions;
        }

        /// <summary>
        /// Exactly one of aCallback and aError runs, unless aCancellationToken is cancelled first.
        /// </summary>
        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            iAuthenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    aError(t.Exception.GetBaseException());
                    return;
                }
                var session = new QobuzSession(iRestApi, iOptions.ApplicationToken, t.Result, iAuthenticator);
                aCallback(new QobuzMediaEndpoint(iLog, iThread, iTagManager, session, iLocalisation));
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
