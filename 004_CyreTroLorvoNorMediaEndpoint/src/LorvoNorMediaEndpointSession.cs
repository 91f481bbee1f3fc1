/*
 * Provides the browse tree for the service. List handles the featured and favourites root tags,
 * and Browse handles a favourite-stations node or a category node. Both end in CreateSnapshot.
 * Each call first cancels the previous request's token. Then, on the watchable thread, it
 * subscribes again to favourite changes and fetches the data; every later favourites change
 * fetches again with that same token. A result becomes a WatchableSnapshot, which is stored as
 * Snapshot before the caller's callback runs. Errors reach the Error action unless the request was
 * cancelled or the session was disposed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using System.Reactive.Linq;
using meldaTo;
using ohMediaEndpoint = CyreTro.MediaEndpoint;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    internal class LorvoNorMediaEndpointSession : IMediaEndpointSession
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly LorvoNorClient iClient;
        private readonly LorvoNorMediaDatumFactory iFactory;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ILocalisation iLocalisation;
        private readonly CancellationToken iCancellationToken;
        private readonly ILorvoNorFavouritesManager iFavouritesManager;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;

        /// <summary>
        /// This is set through the write-only Error property. OnError does nothing while it is
        /// null.
        /// </summary>
        private Action<Exception> iErrorAction;
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// This source yields the current request's token. It is replaced on every List or Browse,
        /// so only the latest request delivers results.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// This is the favourites subscription for the current listing. It is replaced on each new
        /// snapshot and released on Dispose.
        /// </summary>
        private IDisposable iFavouritesWatcher;

        /// <summary>
        /// This hint is given to the root container that List builds.
        /// </summary>
        const string kRoot = "root";
        /// <summary>
        /// Browse searches the node for this hint. The favourite-stations branch is taken only when
        /// the value found equals kFavouriteStationsHint.
        /// </summary>
        const string kFavouritesHint = "favourites";
        const string kFavouriteStationsHint = "stations";
        /// <summary>
        /// Category data are tagged with this hint. Browse searches for it again to get the
        /// category id that it passes to GetChannels.
        /// </summary>
        const string kCategoryHint = "category";

        public LorvoNorMediaEndpointSession(ITagManager aTagManager, IWatchableThread aWatchableThread, LorvoNorClient aClient, ILocalisation aLocalisation, CancellationToken aCancellationToken, ILorvoNorFavouritesManager aFavouritesManager, meldaTo.ILog aLog, LorvoNorMediaDatumFactory aFactory, IBrowseTreeSupport aBrowseTreeSupport)
        {
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iFactory = aFactory;
            iDisposeHandler = new DisposeHandler();
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
            iBrowseTreeSupport = aBrowseTreeSupport;
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iSnapshot;
                }
            }
        }

        public Action<Exception> Error
        {
            set { iErrorAction = value; }
        }

        public void List(ITag aTag, Action aCallback)
        {
            var token = RenewCancellationToken();
            // The container stands in for the root, so that created items have a parent. It uses
            // the tag id as its id, has no parent and carries an empty tag array.
            var fakeRootDatum = iFactory.CreateContainer(null, kRoot, aTag.Id.ToString(), string.Empty, null, new ITag[0]);

            // Featured lists categories and does not refresh favourites. Favourites lists
            // favourite channels and does refresh them. Any other tag reaches Do.Assert(false).
            if (aTag.Id == iTagManager.Browse.Featured.Id)
            {
                CreateSnapshot(
                    aSnapshotFn:() => iClient.GetCategories(token),
                    aFactoryFn:(aCategory) => iFactory.CreateCategory(fakeRootDatum, kCategoryHint, aCategory.Id, aCategory),
                    aCancellationToken: token,
                    aCallback:CreateSnapshotCallback(aCallback),
                    aRefreshFavourites:false);
            }
            else if (aTag.Id == iTagManager.Browse.Favourites.Id)
            {
                CreateSnapshot(
                    aSnapshotFn:() => iClient.GetFavouriteChannels(token),
                    aFactoryFn:(aChannel) => iFactory.CreateChannel(
                        fakeRootDatum,
                        aChannel,
                        aIsFavourite:iFavouritesManager.FavouriteIds.Contains(aChannel.Id),
                        aIsUserSubscribed:iClient.Credentials.IsPaidSubscription),
                    aCancellationToken: token,
                    aCallback:CreateSnapshotCallback(aCallback),
                    aRefreshFavourites:true);
            }
            else
            {
                Do.Assert(false);
            }
        }

        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            var token = RenewCancellationToken();
            // Any value other than "stations", including null, takes the category branch. That
            // branch asserts that a category id is found.
            var hint = iBrowseTreeSupport.Search(aDatum, kFavouritesHint);
            if(hint == kFavouriteStationsHint)
            {
                CreateSnapshot(
                    aSnapshotFn:() => iClient.GetFavouriteChannels(token),
                    aFactoryFn:(aChannel) => iFactory.CreateChannel(
                        aDatum,
                        aChannel,
                        aIsFavourite:iFavouritesManager.FavouriteIds.Contains(aChannel.Id),
                        aIsUserSubscribed:iClient.Credentials.IsPaidSubscription),
                    aCancellationToken: token,
                    aCallback:CreateSnapshotCallback(aCallback),
                    aRefreshFavourites:true);
            }
            else
            {
                var categoryId = iBrowseTreeSupport.Search(aDatum, kCategoryHint);
                Do.Assert(categoryId != null);
                CreateSnapshot(
                    aSnapshotFn:() => iClient.GetChannels(categoryId, token),
                    aFactoryFn:(aChannel) => iFactory.CreateChannel(
                        aParent:aDatum,
                        aChannel:aChannel,
                        aIsFavourite:iFavouritesManager.FavouriteIds.Contains(aChannel.Id),
                        aIsUserSubscribed:iClient.Credentials.IsPaidSubscription),
                    aCancellationToken: token,
                    aCallback:CreateSnapshotCallback(aCallback),
                    aRefreshFavourites:true);
            }
        }

        /// <summary>
        /// Match, Search and Link always throw NotSupportedException on this endpoint.
        /// </summary>
        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            throw new NotSupportedException();
        }

        public void Search(string aValue, Action aAction)
        {
            throw new NotSupportedException();
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This must run on the watchable thread. Cancelling the old source makes pending work for
        /// the older request drop its result and its error. For example, if List is followed
        /// quickly by Browse, the List result arrives, finds its token cancelled and returns.
        /// </summary>
        private CancellationToken RenewCancellationToken()
        {
            iWatchableThread.Assert();
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = new CancellationTokenSource();

            return iCancellationTokenSource.Token;
        }

        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            // The wrapper checks the thread and stores the snapshot so that Snapshot returns it.
            // Only then does it call the caller's callback.
            return aSnapshot =>
                {
                    iWatchableThread.Assert();

                    iSnapshot = aSnapshot;

                    aCallback();
                };
        }

        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback, bool aRefreshFavourites)
        {
            // The work is scheduled, so this method returns before anything is fetched.
            // WhenNotDisposed skips the work if the session is disposed first.
            iWatchableThread.Schedule(() =>
                {
                    iDisposeHandler.WhenNotDisposed(() =>
                        {
                            // The previous watcher is released first, so only one favourites
                            // subscription is live and changes fetch only the current listing
                            // again.
                            if(iFavouritesWatcher != null)
                            {
                                iFavouritesWatcher.Dispose();
                                iFavouritesWatcher = null;
                            }
                            // The manager is signalled before the subscription is made. The
                            // current data is then fetched directly, without waiting for a change.
                            iFavouritesManager.Signal(iTagManager.Radio.Station, aRefreshFavourites);
                            iFavouritesWatcher = iFavouritesManager.WhenFavouritesChange.Subscribe(aFavourites => DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback));
                            DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback);
                        });
                });
        }

        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            try
            {
                // If aSnapshotFn throws synchronously, the catch below handles it.
                var task = aSnapshotFn();

                // This is the success path. It is registered with the request token, and the check
                // inside also covers cancellation that happens after scheduling. A null result
                // produces no callback.
                task.ContinueWith(aTask => iWatchableThread.Schedule(() =>
                {
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (aTask.Result != null)
                        aCallback(new WatchableSnapshot<T>(iWatchableThread, aTask.Result, aFactoryFn, OnError, () => {}));
                }), aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

                // This runs for faulted or cancelled tasks. Only faults are reported, only their
                // first inner exception, and only if the request has not been cancelled.
                task.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        var e = t.Exception;
                        if (!aCancellationToken.IsCancellationRequested)
                        {
                            OnError(e.InnerException);
                        }
                    }
                }, TaskContinuationOptions.NotOnRanToCompletion);
            }
            catch (Exception e)
            {
                if (!aCancellationToken.IsCancellationRequested)
                {
                    // A synchronous failure reports its inner exception when there is one, and
                    // otherwise the exception itself.
                    OnError(e.InnerException ?? e);
                }
            }
        }

        /// <summary>
        /// The report is made on the watchable thread and only while the session is not disposed.
        /// The innermost base exception is passed on, so wrapped errors arrive unwrapped.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(() =>
                {
                    iDisposeHandler.WhenNotDisposed(() =>
                    {
                        if (iErrorAction != null)
                        {
                            iErrorAction(aException.GetBaseException());
                        }
                    });
                });
        }

        public void Dispose()
        {
            // This must be called on the watchable thread. The dispose handler is disposed first,
            // so scheduled snapshot work and error reports that run later are skipped. After that,
            // the pending request is cancelled and the favourites subscription is released.
            iWatchableThread.Assert();

            iDisposeHandler.Dispose();

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            if(iFavouritesWatcher != null)
            {
                iFavouritesWatcher.Dispose();
                iFavouritesWatcher = null;
            }
        }
    }
}
