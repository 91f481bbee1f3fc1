/*
 * Decides whether a TuneIn item may be favourited and reports whether it is. It toggles that state
 * on the server with the client's add or remove user-preset calls. After a completed toggle it
 * records the new value on the item's Favourited tag and publishes the item's first type tag to
 * subscribers. Folder listing and adding are delegated to a FolderProvider this class creates and
 * disposes. One token source guards every pending toggle continuation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Subjects;

using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    // Logic for user favourites.
    internal class TuneInFavouritesManager : ITuneInFavouritesManager, IFolderProvider, IDisposable
    {
        private readonly TuneInClient client;
        private readonly ITagManager tagManager;
        private readonly IFolderProvider folderProvider;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Subject<IEnumerable<ITag>> favouritesChangedObservable;

        private const string kWorldwide = "linnproducts";
        private const string kAustrailia = "linnproducts-australia";
        private const string kBelgiumFL = "linnproducts-belgium-vlaanderen";
        private const string kBelguinFR = "linnproducts-belgique";
        private const string kFrance = "linnproducts-france";
        private const string kGermany = "linnproducts-germany";
        private const string kGermanyS = "linnproducts-germany-south";
        private const string kGibraltar = "linnproducts-gibraltar";
        private const string kItaly = "linnitalia";
        private const string kJapan = "linnproducts-japan";
        private const string kNetherlands = "linnproducts-netherlands";
        private const string kNZ = "linnproducts-newzealand";
        private const string kPoland = "linnproducts-poland";
        private const string kPortugal = "linnproducts-portugal";
        private const string kRussia = "linnproducts-russia";
        private const string kSpain = "linnproducts-spain";
        private const string kSwitzerland = "linnproducts-switzerland";
        private const string kUK = "linnproducts-uk";
        private const string kUSA = "linnproducts-usa";

        /// <summary>
        /// Usernames in this fixed list are refused by CanFavourite regardless of the item.
        /// </summary>
        private string[] peldevioAccounts;

        public TuneInFavouritesManager(IWatchableThread watchanleThread, TuneInClient client, ITagManager tagManager)
        {
            this.client = client;
            this.tagManager = tagManager;
            // Owned by this manager: created here and disposed in Dispose.
            this.folderProvider = new FolderProvider(watchanleThread, tagManager, client);
            this.cancellationTokenSource = new CancellationTokenSource();
            this.favouritesChangedObservable = new Subject<IEnumerable<ITag>>();
            this.peldevioAccounts = new string[] { kWorldwide, kAustrailia, kBelgiumFL, kBelguinFR, kFrance, kGermany, kGermanyS, kGibraltar, kItaly, kJapan, kNetherlands, kNZ, kPoland, kPortugal, kRussia, kSpain, kSwitzerland, kUK, kUSA };
        }

        /// <summary>
        /// Each completed toggle pushes a single-element sequence holding the item's first type
        /// tag. It is raised on a thread-pool thread.
        /// </summary>
        public IObservable<IEnumerable<ITag>> WhenFavouritesChange
        {
            get { return this.favouritesChangedObservable; }
        }
        
        /// <summary>
        /// Checks run in order and any failure returns false. A user must be signed in and not in
        /// the fixed account list, and the item must be non-null. Its Id must be non-empty and
        /// contain "tunein.com", and it must already carry a Favourited tag. A signed-out user
        /// therefore gets false even for a null datum.
        /// </summary>
        public bool CanFavourite(IMediaDatum datum)
        {
            if(string.IsNullOrEmpty(this.client.Username))
            {
                return false;
            }

            if(peldevioAccounts.Contains(this.client.Username))
            {
                return false;
            }

            if(datum == null)
            {
                return false;
            }

            if(datum.Id == null || datum.Id.Equals(String.Empty))
            {
                return false;
            }

            if(datum.Id.Contains("tunein.com") == false)
            {
                return false;
            }

            if(datum[this.tagManager.Audio.Favourited] == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads only the last value of the tag. Because SetState appends, that is the most recent
        /// state. Boolean.Parse throws on anything other than "True" or "False" (case-insensitive).
        /// </summary>
        public bool IsFavourited(IMediaDatum datum)
        {
            if(datum[this.tagManager.Audio.Favourited] != null)
            {
                return Boolean.Parse(datum[this.tagManager.Audio.Favourited].Values.Last());
            }

            return false;
        }

        public Task ToggleFavourited(IMediaDatum datum, bool state)
        {
            return DoToggleFavourited(datum, state);
        }

        /// <summary>
        /// Requires the concrete MediaDatum; any other IMediaDatum implementation throws
        /// InvalidCastException. state.ToString() writes "True" or "False", which IsFavourited
        /// parses back.
        /// </summary>
        private void SetState(IMediaDatum datum, bool state)
        {
            ((MediaDatum)datum).Add(tagManager.Audio.Favourited, state.ToString(), false);
        }

        private Task DoToggleFavourited(IMediaDatum datum, bool state)
        {
            // The Id must be an absolute URI whose query has an "id" key. For a query
            // "?id=s123&x=1", the '?' is trimmed, and "s123" is the preset id sent to the client.
            // A missing key throws from the indexer before any request is made.
            Uri source =  new Uri(datum.Id);
            string query = source.Query;
            IDictionary<string, string> args = Lri.ParseQuery(query.Trim('?'));
            string id = args["id"];
            // Captured before the request so the notification uses the type at call time. Items
            // with no type raise no event.
            ITag type = datum.Type.Any() ? datum.Type.First() : null;

            Task<bool> task = null;

            if(state)
            {
                // The server call itself is not cancellable; Dispose only prevents the follow-up
                // continuation.
                task = client.AddUserPreset(id, CancellationToken.None);
            }
            else
            {
                task = client.RemoveUserPreset(id, CancellationToken.None);
            }

            // OnlyOnRanToCompletion skips the continuation if the client task faults or is
            // cancelled, leaving the returned task cancelled with no state change. When the server
            // answers false, the local state is kept but subscribers are still notified.
            return task.ContinueWith(t =>
            {
                if (t.Result)
                {
                    this.SetState(datum, state);
                }

                if (type != null)
                {
                    this.favouritesChangedObservable.OnNext(new[] { type });
                }
            },
            this.cancellationTokenSource.Token,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.Default);
        }

        public void Update()
        {
            this.folderProvider.Update();
        }
        
        /// <summary>
        /// The item is marked favourited locally straight after the folder provider call, with no
        /// server result to confirm it.
        /// </summary>
        public void AddTo(string aFolderId, IMediaDatum aDatum)
        {
            this.folderProvider.AddTo(aFolderId, aDatum);
            SetState(aDatum, true);
        }

        public IWatchable<IEnumerable<IFolder>> WatchableFolders
        {
            get { return this.folderProvider.WatchableFolders; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancelling first stops queued toggle continuations from touching the item or raising
        /// events, then the owned folder provider is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();

                this.folderProvider.Dispose();
            }
        }
    }
}
