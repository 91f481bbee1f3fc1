using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using CyreTro.TuneIn.MediaEndpoint.Utils;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// Browses the TuneIn directory: home, the user's preset folders, containers reloaded by link,
    /// key or id, stations (described, then their schedule) and shows (described, then their
    /// topics), and search. Each request cancels the one before, so only the latest result replaces
    /// Snapshot.
    /// </summary>
    internal class TuneInMediaEndpointSession : IMediaEndpointSession
    {
        private readonly IWatchableThread thread;
        private readonly ITagManager tagManager;
        private readonly TuneInClient client;
        private readonly TuneInMediaDatumFactory factory;
        private readonly DisposeHandler disposeHandler;

        private Action<Exception> error;
        private IWatchableSnapshot<IMediaDatum> snapshot;
        private CancellationTokenSource cancellationTokenSource;

        public TuneInMediaEndpointSession(IWatchableThread thread, ITagManager tagManager, TuneInClient client, TuneInMediaDatumFactory factory)
        {
            this.thread = thread;
            this.tagManager = tagManager;
            this.client = client;
            this.factory = factory;
            this.disposeHandler = new DisposeHandler();
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get { return snapshot; }
        }

        public Action<Exception> Error
        {
            set { error = value; }
        }

        /// <summary>
        /// Favourites lists the user's preset folders; any other tag lists home.
        /// </summary>
        public void List(ITag tag, Action callback)
        {
            if (tag == tagManager.Browse.Favourites)
            {
                Create(ct => client.UserFolders(ct), folder => factory.CreateContainer(null, new Body { Text = folder.Name, Link = folder.Link }), callback);
            }
            else
            {
                Create(ct => client.BrowseHome(ct), body => CreateItem(null, body), callback);
            }
        }

        /// <summary>
        /// A null datum is the top of the tree: home.
        /// </summary>
        public void Browse(IMediaDatum datum, Action callback)
        {
            if (datum == null)
            {
                List(tagManager.Browse.Featured, callback);
                return;
            }

            var hints = new DatumBrowseHints(datum);
            switch (factory.Support.GetDatumType(datum))
            {
                case EDatumType.RadioStation:
                    Create(ct => client.DescribeRadio(hints.Id, ct).ContinueWith(t =>
                    {
                        var radio = t.Result.Body.First();
                        factory.AddToRadio(datum, radio);
                        return radio.GetSchedule();
                    }, ct).Unwrap(), schedule => factory.CreateSchedule(datum, schedule), callback);
                    break;
                case EDatumType.RadioShow:
                    Create(ct => client.DescribeProgram(hints.Id, ct).ContinueWith(t =>
                    {
                        var program = t.Result.Body.First();
                        factory.AddToProgram(datum, program);
                        return program.GetTopics();
                    }, ct).Unwrap(), topic => factory.CreateTopic(datum, topic), callback);
                    break;
                default:
                    if (hints.Hint == TuneInMediaDatumFactory.kKeyHint)
                    {
                        Create(ct => client.BrowseWithKey(hints.Link, hints.Key, ct), child => CreateItem(datum, child), callback);
                    }
                    else if (hints.HasLink)
                    {
                        Create(ct => client.BrowseIntoBody(hints.Link, ct), body => CreateItem(datum, body), callback);
                    }
                    else
                    {
                        Create(ct => client.BrowseById(hints.Id, ct), body => CreateItem(datum, body), callback);
                    }
                    break;
            }
        }

        /// <summary>
        /// The guide entry with the id value, e.g. a station's or a category's.
        /// </summary>
        public void Link(ITag tag, string value, Action callback)
        {
            Create(ct => client.BrowseById(value, ct), body => CreateItem(null, body), callback);
        }

        /// <summary>
        /// Shows, stations playing an artist (Audio.Artist) or, for any other tag, stations.
        /// </summary>
        public void Match(ITag tag, string value, Action callback)
        {
            Func<CancellationToken, Task<ISnapshot<IBody>>> search = ct => client.SearchStations(value, ct);
            if (tag == tagManager.Radio.Show)
            {
                search = ct => client.SearchShows(value, ct);
            }
            else if (tag == tagManager.Audio.Artist)
            {
                search = ct => client.SearchByArtist(value, ct);
            }
            Create(search, body => factory.CreateSearchResult(null, body), callback);
        }

        public void Search(string value, Action callback)
        {
            Match(tagManager.Radio.Station, value, callback);
        }

        private IMediaDatum CreateItem(IMediaDatum parent, IBody body)
        {
            return body.IsStationOrShow() ? factory.CreateRadioObject(parent, body) : factory.CreateContainer(parent, body);
        }

        private IMediaDatum CreateItem(IMediaDatum parent, IChild child)
        {
            return child.IsStationOrShow() ? factory.CreateRadioObject(parent, child) : factory.CreateContainer(parent, child);
        }

        /// <summary>
        /// Runs the fetch off the watchable thread; its snapshot, or its failure, comes back on the
        /// watchable thread unless a later request or Dispose came first.
        /// </summary>
        private void Create<T>(Func<CancellationToken, Task<ISnapshot<T>>> fetch, Func<T, IMediaDatum> create, Action callback)
        {
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            Task.Run(() => fetch(token)).ContinueWith(t => thread.Schedule(() => disposeHandler.WhenNotDisposed(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                if (t.Status != TaskStatus.RanToCompletion)
                {
                    // A call that ends cancelled has no exception to pass on.
                    error?.Invoke(t.Exception?.GetBaseException() ?? new TaskCanceledException(t));
                    return;
                }
                snapshot = new WatchableSnapshot<T>(thread, t.Result, create, OnError, () => { });
                callback();
            })), TaskScheduler.Default);
        }

        private void OnError(Exception exception)
        {
            thread.Schedule(() => disposeHandler.WhenNotDisposed(() => error?.Invoke(exception)));
        }

        public void Dispose()
        {
            disposeHandler.Dispose();
            cancellationTokenSource?.Cancel();
        }
    }
}
