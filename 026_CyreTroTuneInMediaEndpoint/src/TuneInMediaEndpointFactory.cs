/*
 * Signs in through the authenticator, then on success builds a TuneIn client over a session, a
 * datum factory and a favourites manager that shares that client, and hands the resulting endpoint
 * to aCallback. Any other outcome of the sign-in is logged and passed to aError.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using meldaTo;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// Signs in to get the partner id and user, then builds the TuneIn endpoint over a session on
    /// the given REST API.
    /// </summary>
    public class TuneInMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly IStreamingServiceAuthenticator<TuneInCredentials> authenticator;
        private readonly ITagManager tagManager;
        private readonly IWatchableThread thread;
        private readonly ILog log;
        private readonly IRestApi restApi;
        private readonly TuneInSessionOptions options;

        public TuneInMediaEndpointFactory(IStreamingServiceAuthenticator<TuneInCredentials> authenticator, ITagManager tagManager, IWatchableThread thread, ILog log, IRestApi restApi, TuneInSessionOptions options)
        {
            this.authenticator = authenticator;
            this.tagManager = tagManager;
            this.thread = thread;
            this.log = log;
            this.restApi = restApi;
            this.options = options;
        }

        /// <summary>
        /// A failed or cancelled sign-in goes to aError; the endpoint owns the REST API from then on.
        /// </summary>
        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            // No cancellation token or continuation options are passed, so this continuation also
            // runs after a faulted or cancelled sign-in and reports it.
            authenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                if (t.Status != TaskStatus.RanToCompletion)
                {
                    // A cancelled task carries no Exception, so a TaskCanceledException is built
                    // from t to give the log and aError an exception.
                    var exception = t.Exception?.GetBaseException() ?? new TaskCanceledException(t);
                    log.With(nameof(TuneInMediaEndpointFactory), nameof(Create)).Write("TuneIn sign-in failed", exception);
                    aError(exception);
                    return;
                }
                // The session is only built after a successful sign-in, because t.Result is read
                // here and that needs the completed login.
                var client = new TuneInClient(new TuneInSession(restApi, options.ApplicationToken, t.Result), options);
                var factory = new TuneInMediaDatumFactory(tagManager, new BrowseTreeSupport(TuneInClient.kTuneInCodec, tagManager));
                aCallback(new TuneInMediaEndpoint(thread, tagManager, client, factory, new TuneInFavouritesManager(thread, client, tagManager)));
            }, TaskScheduler.Default);
        }
    }
}
