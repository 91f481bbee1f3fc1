/*
 * Wraps the favourite toggle for Ralvivel media datums. CanFavourite and IsFavourited read the
 * Audio.Favourited and Browse.Favourites tags, and ToggleFavourited sends a request to the
 * endpoint stored in Browse.Favourites. After a successful request it rewrites both tags on the
 * datum and emits on WhenFavouritesChange. Every request and continuation shares one cancellation
 * token, which Dispose cancels. Any member called after Dispose trips the disposed assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Ralvivel;
using CyreTro.Os.App;
using meldaTo;
using CyreTro.MediaEndpoint.Support;

namespace Ralvivel.MediaEndpoint
{
    internal class RalvivelFavouritesManager : IRalvivelFavouritesManager
    {
        /// <summary>
        /// These path words are matched as plain substrings anywhere in the endpoint, not as whole
        /// path segments.
        /// </summary>
        internal const string kFavouriteEndpointPath = "insert";
        internal const string kUnfavouriteEndpointPath = "remove";

        private readonly ILog                                          log;
        private readonly IRalvivelClient                                client;
        private readonly ITagManager                                   tagManager;
        private readonly IBrowseTreeSupport                            browseTreeSupport;
        /// <summary>
        /// Passed to every favourite request and its continuation. Cancelling it in Dispose cancels
        /// any toggle still pending.
        /// </summary>
        private readonly CancellationTokenSource                       cancellationTokenSource;
        /// <summary>
        /// Emits once after each successful toggle. It is disposed together with the manager.
        /// </summary>
        private readonly Subject<IEnumerable<ITag>>                    observableFavouritesChanged;

        private bool                                                   disposed;

        public RalvivelFavouritesManager(ILog log, ITagManager tagManager, IRalvivelClient client, IBrowseTreeSupport browseTreeSupport)
        {
            this.log                    = log;
            this.client                 = client;
            this.tagManager             = tagManager;
            this.browseTreeSupport      = browseTreeSupport;
            this.disposed               = false;

            this.cancellationTokenSource        = new CancellationTokenSource();
            this.observableFavouritesChanged    = new Subject<IEnumerable<ITag>>();
        }

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange { get { return this.observableFavouritesChanged; } }

        /// <summary>
        /// Returns false for a null or unsupported datum. Otherwise it is true only when both
        /// favourite tags exist on the datum, whatever their values are.
        /// </summary>
        public bool CanFavourite(IMediaDatum datum)
        {
            Do.Assert(!this.disposed, "Already disposed.");

            if (datum == null)
            {
                return false;
            }

            if (this.browseTreeSupport.Supports(datum))
            {
                return (datum[this.tagManager.Audio.Favourited] != null && datum[this.tagManager.Browse.Favourites] != null);
            }

            return false;
        }

        /// <summary>
        /// Reads the last value of the Audio.Favourited tag. A missing tag, or text that
        /// Boolean.TryParse rejects, gives false. For example, values ["false", "True"] give true,
        /// because parsing ignores case.
        /// </summary>
        public bool IsFavourited(IMediaDatum datum)
        {
            Do.Assert(!this.disposed, "Already disposed");
            Do.Assert(datum != null, "Null datum");
            Do.Assert(this.browseTreeSupport.Supports(datum), "Datum not supported");

            string favouriteValue = (datum[this.tagManager.Audio.Favourited]?.Values?.Last()) ?? string.Empty;
            return (Boolean.TryParse(favouriteValue, out bool isFavourited) && isFavourited);
        }

        /// <summary>
        /// The request always goes to the endpoint currently stored on the datum. shouldFavourite
        /// only decides the tag value written afterwards. If no endpoint is stored, a faulted task
        /// is returned and no request is made.
        /// </summary>
        public Task ToggleFavourited(IMediaDatum datum, bool shouldFavourite)
        {
            Do.Assert(!this.disposed, "Already disposed");
            Do.Assert(this.browseTreeSupport.Supports(datum), "Datum not supported");

            var favouriteEndpoint = (datum[this.tagManager.Browse.Favourites]?.Values?.Last()) ?? string.Empty;
            if (string.IsNullOrEmpty(favouriteEndpoint))
                return Task.FromException(new Exception("Datum had no favourite endpoint information"));

            // A faulted request is logged and its base exception is rethrown, so the returned task
            // faults with that exception. Because of NotOnCanceled and the shared token, a
            // cancelled request or a disposed manager leaves the returned task cancelled, the
            // datum unchanged and no event sent.
            return this.client.MakeFavouriteRequest(favouriteEndpoint, this.cancellationTokenSource.Token).ContinueWith(t => 
            {
                if(t.IsFaulted)
                {
                    var ex = t.Exception.GetBaseException();
                    this.log.With(tag: "RalvivelFavouritesManager", function: "ToggleFavourited").Write("Failed to favourite Ralvivel item.", ex);
                    throw ex;
                }

                // Only a concrete MediaDatum is rewritten in place. Other implementations keep
                // their old tags, but the event below still fires.
                if (datum is MediaDatum mediaDatum)
                {
                    // add the favourited tag
                    mediaDatum.Add(tagManager.Audio.Favourited, shouldFavourite.ToString(), isMultipleAllowed: false);

                    // patch the favourite endpoint
                    // If the endpoint holds neither path word, this returns null once the assert
                    // is not enforced. That null is then stored as the endpoint.
                    string patchedEndpoint = PatchRalvivelFavouriteEndpoint(favouriteEndpoint);

                    // change the favourite endpoint
                    mediaDatum.Add(tagManager.Browse.Favourites, patchedEndpoint, isMultipleAllowed: false);
                }

                // The event carries only the Browse.Favourites tag, not Audio.Favourited.
                this.observableFavouritesChanged.OnNext(new ITag[] { tagManager.Browse.Favourites });
            },
            this.cancellationTokenSource.Token,
            TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
            TaskScheduler.Default);
        }

        /// <summary>
        /// Swaps between the two path words so the next toggle calls the opposite action. For
        /// example, ".../insert/7" becomes ".../remove/7". "insert" is checked first, and Replace
        /// swaps every occurrence of the matched word.
        /// </summary>
        private static string PatchRalvivelFavouriteEndpoint(string endpoint)
        {
            if(endpoint.Contains(kFavouriteEndpointPath))
            {
                return endpoint.Replace(kFavouriteEndpointPath, kUnfavouriteEndpointPath);
            }
            else if (endpoint.Contains(kUnfavouriteEndpointPath))
            {
                return endpoint.Replace(kUnfavouriteEndpointPath, kFavouriteEndpointPath);
            }
            else
            {
                Do.Assert(false, "Invalid endpoint given.");
                return null;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is false, nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This flag is what the disposed assertions in the public methods check.
                this.disposed = true;

                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();

                this.observableFavouritesChanged.Dispose();
            }
        }
    }
}
