/*
 * Adapts a radio-only client to the IRalvivelClient interface by rebuilding the inner client
 * whenever the device capability watcher reports a new support state or account id. The
 * constructor combines those two streams. For each combined value it first publishes NoDevice and
 * tears down any existing client, API and subscription. It then either publishes Unavailable or
 * builds a new client whose own state is forwarded into the shared state subject. Browse, search,
 * favourite and playlist calls go to whichever client is current, so callers should wait for a
 * state from the current client before using them; login and logout are rejected.
 */
using System;
using System.Threading;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using meldaTo;
using System.Collections.Generic;
using Ralvivel;
using Ralvivel.Objects;
using CyreTro.Os.App;

namespace StreamingService
{
    internal class RalvivelRadioClientAdapter : IRalvivelClient
    {
        private const string kRalvivelRadioDeviceIdConfigKey = "RadioRalvivelUserId";
        private const string kServiceId = "ralvivel.radios";
        private const string kServiceEndpoint = "ralvivel/radios";
        private readonly meldaTo.ILog log;
        private readonly IWatchableThread thread;
        private readonly IDisposable capabilityStateWatcher;
        private readonly RalvivelApiFactory ralvivelApiFactory;
        /// <summary>
        /// Publishes the adapter's service state; being a BehaviorSubject it starts at NoDevice and
        /// replays the latest value to each new subscriber.
        /// </summary>
        private readonly BehaviorSubject<ERalvivelServiceState> observableRalvivelStateWrapper;

        /// <summary>
        /// The API and the client are replaced together: both are null until a supported device
        /// with an account id arrives, and again after each teardown.
        /// </summary>
        private RalvivelRestApi ralvivelApi;
        private RalvivelClient clientInternal;

        /// <summary>
        /// This subscription is disposed before the client, so the last state changes of a disposed
        /// client do not reach observableRalvivelStateWrapper.
        /// </summary>
        private IDisposable clientStateWatcher;

        public RalvivelRadioClientAdapter
            (meldaTo.ILog log,
            IWatchableThread thread,
            RalvivelApiFactory ralvivelApiFactory,
            IRalvivelRadioDeviceCapabilityWatcher deviceCapabilityWatcher)
        {
            this.log = log;
            this.thread = thread;
            this.ralvivelApiFactory = ralvivelApiFactory;

            observableRalvivelStateWrapper = new BehaviorSubject<ERalvivelServiceState>(ERalvivelServiceState.NoDevice);

            var deviceCapabilityStateWatcher = deviceCapabilityWatcher.State;
            var accountIdWatcher = deviceCapabilityWatcher.AccountId;

            // CombineLatest emits nothing until both the support state and the account id have
            // produced a value. After that it emits on every change of either, so a new account id
            // on an already available device also rebuilds the client.
            capabilityStateWatcher = deviceCapabilityStateWatcher
                .CombineLatest(
                    accountIdWatcher,
                    (state, accountId) => new DeviceState(state, accountId))
                .Subscribe(x =>
                {
                    // Publishing NoDevice first gives subscribers a reset between two clients,
                    // even when the next state equals the previous one.
                    observableRalvivelStateWrapper.OnNext(ERalvivelServiceState.NoDevice);

                    // Both conditions are needed. For example, Available with an empty account id,
                    // or NotAssociated with an id, is treated as Unavailable.
                    var ralvivelSupported = x.DeviceSupportState == EDeviceSupportState.Available &&
                                           !string.IsNullOrEmpty(x.AccountId);
                    ClearExistingClient();

                    if (!ralvivelSupported)
                    {
                        observableRalvivelStateWrapper.OnNext(ERalvivelServiceState.Unavailable);
                    }
                    else
                    {
                        ConstructNewClient(x.AccountId);
                    }
                });
        }

        private void ConstructNewClient(string deviceIdToUse)
        {
            // The account id is the value given to the API factory delegate as the device id.
            ralvivelApi = ralvivelApiFactory.Invoke(deviceIdToUse);
            clientInternal = new RalvivelClient(kServiceId, kServiceEndpoint, ralvivelApi, log);
            // DistinctUntilChanged drops repeats of the same client state before they are
            // forwarded to the shared subject.
            clientStateWatcher = clientInternal
                .State
                .DistinctUntilChanged()
                .Subscribe(MoveToState);
        }

        /// <summary>
        /// Order matters: unsubscribe first, then dispose the client, then the API it was built on.
        /// The null checks let this run when no client exists yet, as on the first combined value.
        /// </summary>
        private void ClearExistingClient()
        {
            clientStateWatcher?.Dispose();
            clientStateWatcher = null;

            clientInternal?.Dispose();
            clientInternal = null;

            ralvivelApi?.Dispose();
            ralvivelApi = null;
        }

        private void MoveToState(ERalvivelServiceState newState)
            => observableRalvivelStateWrapper.OnNext(newState);

        /// <summary>
        /// These three properties return null while no client exists.
        /// </summary>
        public string DeviceId => clientInternal?.DeviceId;

        public string ServiceId => clientInternal?.ServiceId;

        public string ServiceEndpoint => clientInternal?.ServiceEndpoint;

        /// <summary>
        /// This property always yields a single empty string, because the service has no login.
        /// </summary>
        public IObservable<string> CurrentUsername => Observable.Return(string.Empty);

        private class DeviceState
        {
            public DeviceState(EDeviceSupportState deviceState, string accountId)
            {
                DeviceSupportState = deviceState;
                AccountId = accountId;
            }

            public string AccountId { get; }

            public EDeviceSupportState DeviceSupportState { get; }
        }

        public IObservable<ERalvivelServiceState> State => observableRalvivelStateWrapper;

        public Task<IReadOnlyList<IRalvivelObject>> GetRootBrowseTree(CancellationToken cancellationToken)
        {
            // The assert covers calls made between a teardown and a rebuild; each delegating
            // method below has the same check.
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.GetRootBrowseTree(cancellationToken);
        }

        public Task<IRalvivelObject> GetObject(string objectUrl, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.GetObject(objectUrl, cancellationToken);
        }

        public Task<IRalvivelObject> GetContainerContents(string containerUrl, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.GetContainerContents(containerUrl, cancellationToken);
        }

        public Task<IRalvivelObject> SearchAlbums(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.SearchAlbums(query, cancellationToken);
        }

        public Task<IRalvivelObject> SearchArtists(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.SearchArtists(query, cancellationToken);
        }

        public Task<IRalvivelObject> SearchPlaylists(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.SearchPlaylists(query, cancellationToken);
        }

        public Task<IRalvivelObject> SearchTracks(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.SearchTracks(query, cancellationToken);
        }

        public Task<IRalvivelObject> SearchRadio(string query, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.SearchRadio(query, cancellationToken);
        }

        public Task<Boolean> MakeFavouriteRequest(string favouriteUrl, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.MakeFavouriteRequest(favouriteUrl, cancellationToken);
        }

        public Task<IRalvivelObject> MakePlaylistRequest(string playlistUrl, CancellationToken cancellationToken)
        {
            Do.Assert(clientInternal != null, "Accessing null client.");

            return clientInternal.MakePlaylistRequest(playlistUrl, cancellationToken);
        }

        /// <summary>
        /// Both account methods throw NotSupportedException at once instead of returning a failed
        /// task.
        /// </summary>
        public Task<Boolean> Login(string username, string password)
        {
            throw new NotSupportedException("RalvivelRadio does not support logging in.");
        }

        public Task Logout()
        {
            throw new NotSupportedException("RalvivelRadio does not support logging out.");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The capability subscription is stopped first, so no new client can be built after
        /// ClearExistingClient runs; the state subject is disposed last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                capabilityStateWatcher.Dispose();
                ClearExistingClient();
                observableRalvivelStateWrapper.Dispose();
            }
        }
    }
}
