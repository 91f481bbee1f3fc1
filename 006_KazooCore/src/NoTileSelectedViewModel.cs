/*
 * Works out why no tile is shown and whether to prompt about a network problem. Watchers on
 * available rooms and on enabled tiles set two flags, and each change recomputes BusyState by
 * adding a flag for whatever is missing. ShowProgress is true whenever anything beyond
 * NoTileSelected is set. Each BusyState change is also pushed into a subject, whose stream turns
 * the full problem state into ShowNetworkIssuePrompt after a six-second wait and drops the change
 * if the state clears first. All three subscriptions share one composite disposable, which Dispose
 * releases once.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CyreTro.Os.App;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;


namespace Kazoo.Core
{
    public class NoTileSelectedViewModel : NavigableViewModel<NavigationParameters>, IDisposable
    {
        /// <summary>
        /// All three flags together mean that both rooms and tiles are missing; only this exact
        /// combination counts as a network problem.
        /// </summary>
        const EBusyState kNetworkProblemState = EBusyState.NoRoomsFound | EBusyState.NoTilesAvailable | EBusyState.NoTileSelected;

        readonly IDisposable iCompositeDisposable;
        /// <summary>
        /// Carries each new BusyState into the network-prompt stream built in the constructor.
        /// </summary>
        readonly Subject<EBusyState> iBusyStateSubject;

        bool iRoomsAvailable;
        bool iTilesAvailable;

        EBusyState iBusyState;
        bool iShowProgress;
        bool iShowNetworkIssuePrompt;

        public NoTileSelectedViewModel(IModel aModel) : base(aModel)
        {
            // Both availability flags start false until the watchers report.
            iBusyState = EBusyState.NoTileSelected;
            iBusyStateSubject = new Subject<EBusyState>();

            var watchRooms = aModel.House.RoomsAvailable.CreateWatcher(
                available =>
                {
                    // Any() reduces the watched collection to whether it holds at least one item.
                    iRoomsAvailable = available.Any();
                    this.UpdateBusyState();
                }
            );

            var watchTiles = aModel.Tiles.EnabledTiles.CreateWatcher(
                available =>
                {
                    iTilesAvailable = available.Any();
                    this.UpdateBusyState();
                }
            );

            // Throttle with a per-value selector emits a value only when its own stream produces
            // before a newer value arrives. A true waits six seconds and a false passes at once.
            // So a problem that clears within six seconds never shows the prompt, and clearing
            // hides it straight away. DistinctUntilChanged stops repeated equal values from
            // restarting the wait.
            var watchShowNetworkErrorSubscription = iBusyStateSubject
                .Select(state => state == kNetworkProblemState)
                .DistinctUntilChanged()
                .Throttle(isProblemState =>
                {
                    IObservable<bool> stream = Observable.Return(isProblemState);

                    // The problem state is transitory, as such, we only want to
                    // act on it if it's a sustained problem, or if tiles and
                    // rooms are not available (i.e. no other content).
                    //
                    if (isProblemState)
                    {
                        stream = stream.Delay(TimeSpan.FromSeconds(6));
                    }

                    return stream;
                })
                .Subscribe(isProblemState =>
                {
                    this.ShowNetworkIssuePrompt = isProblemState;
                })
            ;

            var compositeDisposable = new CompositeDisposable();
            compositeDisposable.Add(watchRooms);
            compositeDisposable.Add(watchTiles);
            compositeDisposable.Add(watchShowNetworkErrorSubscription);

            iCompositeDisposable = compositeDisposable;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;
        /// <summary>
        /// Only the disposing path does work; the flag makes repeat calls a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.disposed)
                {
                    disposed = true;
                    this.iCompositeDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Example: rooms present and tiles missing gives NoTileSelected|NoTilesAvailable, so
        /// ShowProgress is true but the prompt stays off. With both present the state is just
        /// NoTileSelected and ShowProgress is false.
        /// </summary>
        void UpdateBusyState()
        {
            var newState = EBusyState.NoTileSelected;

            if (!iRoomsAvailable) {
                newState |= EBusyState.NoRoomsFound;
            }

            if (!iTilesAvailable) {
                newState |= EBusyState.NoTilesAvailable;
            }

            // Unchanged states skip the setter, so the subject and the bindings see only real
            // changes.
            if (newState != this.BusyState) {
                this.BusyState = newState;
                this.ShowProgress = newState != EBusyState.NoTileSelected;
            }
        }

        public EBusyState BusyState
        {
            get
            {
                return this.iBusyState;
            }
            private set
            {
                this.iBusyState = value;
                // The subject is fed before bindings are notified.
                this.iBusyStateSubject.OnNext(this.iBusyState);
                this.RaisePropertyChanged(() => this.BusyState);
            }
        }

        public bool ShowProgress
        {
            get
            {
                return iShowProgress;
            }
            private set
            {
                this.iShowProgress = value;
                this.RaisePropertyChanged(() => this.ShowProgress);
            }
        }

        public bool ShowNetworkIssuePrompt
        {
            get
            {
                return iShowNetworkIssuePrompt;
            }
            private set
            {
                this.iShowNetworkIssuePrompt = value;
                this.RaisePropertyChanged(() => this.ShowNetworkIssuePrompt);
            }
        }

        /// <summary>
        /// Unlike the other view models here, this one reports itself as a navigation root.
        /// </summary>
        public override Boolean IsRoot
        {
            get
            {
                return true;
            }
        }
    }
}
