/*
 * Creates the endpoint only after a successful login. The authenticator's result becomes the
 * credentials of a new client built over the two REST APIs and the artwork server the factory
 * holds. Each Create builds a new client and endpoint, and the endpoint disposes that client in
 * its own Dispose. Both callbacks run on a thread-pool thread through TaskScheduler.Default, not
 * on the watchable thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    /// <summary>
    /// Signs in through the authenticator, then makes the endpoint over a client for the API, the
    /// favourites API and the artwork server given.
    /// </summary>
    public class LorvoNorMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly IStreamingServiceAuthenticator<LorvoNorCredentials> iAuthenticator;
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly ILog iLog;
        private readonly IRestApi iRestApi;
        private readonly IRestApi iRestApiFavourites;
        private readonly string iArtworkServer;

        public LorvoNorMediaEndpointFactory(IStreamingServiceAuthenticator<LorvoNorCredentials> aAuthenticator, ITagManager aTagManager, IWatchableThread aWatchableThread,
            Func<string[], ILocalisation> aLocalisation, ILog aLog, IRestApi aRestApi, IRestApi aRestApiFavourites, string aArtworkServer)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iRestApi = aRestApi;
            iRestApiFavourites = aRestApiFavourites;
            iArtworkServer = aArtworkServer;
        }

        /// <summary>
        /// A failed sign-in reaches aError; a cancelled one calls neither.
        /// </summary>
        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            // The token goes only to Login; the continuation is not tied to it, so it always runs
            // and sorts the outcome itself.
            iAuthenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // GetBaseException unwraps the task's AggregateException to the underlying
                    // cause.
                    aError(t.Exception.GetBaseException());
                }
                else if (!t.IsCanceled)
                {
                    // A fresh client for every successful login, built with the credentials Login
                    // returned.
                    var client = new LorvoNorClient(t.Result, iRestApi, iRestApiFavourites, iArtworkServer);
                    aCallback(new LorvoNorMediaEndpoint(iTagManager, iWatchableThread, client, iLocalisation, iLog));
                }
            }, TaskScheduler.Default);
        }
    }
}
