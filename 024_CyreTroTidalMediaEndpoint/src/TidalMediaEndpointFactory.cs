using System;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Builds the TIDAL media endpoint for one set of credentials: it logs in through the
    /// authenticator, then makes the session, client, favourites and endpoint over that login.
    /// </summary>
    public class TidalMediaEndpointFactory
    {
        private readonly IStreamingServiceAuthenticator<TidalCredentials> authenticator;
        private readonly ITagManager tagManager;
        private readonly IWatchableThread thread;
        private readonly Func<string[], ILocalisation> localisation;
        private readonly ILog log;
        private readonly IRestApi restApi;
        private readonly TidalSessionOptions options;

        public TidalMediaEndpointFactory(IStreamingServiceAuthenticator<TidalCredentials> authenticator, ITagManager tagManager, IWatchableThread thread,
            Func<string[], ILocalisation> localisation, ILog log, IRestApi restApi, TidalSessionOptions options)
        {
            this.authenticator = authenticator;
            this.tagManager = tagManager;
            this.thread = thread;
            this.localisation = localisation;
            this.log = log;
            this.restApi = restApi;
            this.options = options;
        }

        /// <summary>
        /// The endpoint goes to successCallback once logged in; a failed login goes to
        /// failureCallback with its base exception.
        /// </summary>
        public void Create(CancellationToken cancellationToken, Action<IStreamingServiceMediaEndpoint> successCallback, Action<Exception> failureCallback)
        {
            authenticator.Login(cancellationToken).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    failureCallback(t.Exception.GetBaseException());
                    return;
                }
                var client = new TidalClient(new TidalSession(restApi, t.Result, authenticator), options);
                successCallback(new TidalMediaEndpoint(tagManager, thread, localisation, log, client, options));
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
