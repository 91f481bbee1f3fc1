/*
 * Adapts the Ralvivel client to the username and password handler, enabled watcher and endpoint
 * factory interfaces used by a streaming service. One subscription to the client's State feeds a
 * BehaviorSubject of login states, which starts at Waiting. Login, Verify and Logout pass straight
 * through to the client. CreateEndpoint turns the callback-style endpoint factory into a
 * cancellable task.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using Ralvivel;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace StreamingService.Ralvivel
{
    /// <summary>
    /// Maps the Ralvivel client's state onto username and password login states. Relogin and Enable
    /// are not supported.
    /// </summary>
    internal class RalvivelLoginHandler : IDisposable, IUsernamePasswordStreamingServiceHandler, IServiceEnabledWatcher, IStreamingServiceEndpointFactory
    {
        private const string kNotSupported = "Action is not supported by Ralvivel.";

        private readonly global::Ralvivel.IRalvivelClient ralvivelClient;
        private readonly UsernamePasswordBackedEndpointFactory endpointFactory;
        private readonly BehaviorSubject<EUsernamePasswordLoginState> observableState;
        private readonly IDisposable stateSubscription;

        public RalvivelLoginHandler(global::Ralvivel.IRalvivelClient ralvivelClient, UsernamePasswordBackedEndpointFactory endpointFactory)
        {
            this.ralvivelClient = ralvivelClient;
            this.endpointFactory = endpointFactory;
            // Starts at Waiting so subscribers have a value before the client's first state
            // arrives.
            this.observableState = new BehaviorSubject<EUsernamePasswordLoginState>(EUsernamePasswordLoginState.Waiting);
            this.stateSubscription = this.ralvivelClient.State.Subscribe(this.OnRalvivelClientStateChanged);
        }

        #region IUsernamePasswordStreamingServiceHandler

        public virtual IObservable<string> CurrentUsername => this.ralvivelClient.CurrentUsername;

        public IObservable<EUsernamePasswordLoginState> State => this.observableState;

        public Task Logout()
        {
            return this.ralvivelClient.Logout();
        }

        public Task Relogin()
        {
            throw new NotSupportedException(RalvivelLoginHandler.kNotSupported);
        }

        /// <summary>
        /// verifyFirst is not passed on; the client's Login is called either way.
        /// </summary>
        public Task<bool> Login(string username, string password, bool verifyFirst = true)
        {
            return this.ralvivelClient.Login(username, password);
        }

        /// <summary>
        /// Makes the same client Login call as Login, so verifying has the same effect on the
        /// client as logging in.
        /// </summary>
        public Task<bool> Verify(string username, string password)
        {
            return this.ralvivelClient.Login(username, password);
        }

        #endregion

        #region IServiceEnabledWatcher

        /// <summary>
        /// Always reports enabled, because Ralvivel exposes no enabled state of its own.
        /// </summary>
        public IObservable<bool> EnabledState => Observable.Return(true);

        public Task Enable()
        {
            throw new NotSupportedException(RalvivelLoginHandler.kNotSupported);
        }

        #endregion

        #region IStreamingServiceEndpointFactory

        /// <summary>
        /// Because the calls use Try*, whichever of cancellation, result or error comes first
        /// settles the task, and later ones are ignored. The cancellation registration is disposed
        /// once the task finishes in any way. Null is passed for the factory's first two arguments.
        /// </summary>
        public Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<IProxyMediaEndpoint>();
            var cancellationWatcher = cancellationToken.Register(() => tcs.TrySetCanceled());

            this.endpointFactory.Invoke(null, null, cancellationToken,
                ep => tcs.TrySetResult(ep),
                ex => tcs.TrySetException(ex));

            tcs.Task.ContinueWith(_ => cancellationWatcher.Dispose());
            return tcs.Task;
        }

        #endregion        

        /// <summary>
        /// Unknown and any other unlisted client state publish nothing, so the last login state
        /// stays, which at first is Waiting.
        /// </summary>
        private void OnRalvivelClientStateChanged(ERalvivelServiceState clientState)
        {
            switch (clientState)
            {
                case ERalvivelServiceState.Refreshing:
                    this.observableState.OnNext(EUsernamePasswordLoginState.Waiting);
                    break;
                case ERalvivelServiceState.RefreshFailed:
                    this.observableState.OnNext(EUsernamePasswordLoginState.LoginError);
                    break;
                case ERalvivelServiceState.InvalidDetails:
                    this.observableState.OnNext(EUsernamePasswordLoginState.InvalidDetails);
                    break;
                case ERalvivelServiceState.RequiredLogin:
                    this.observableState.OnNext(EUsernamePasswordLoginState.NoDetails);
                    break;
                case ERalvivelServiceState.LoggedIn:
                    this.observableState.OnNext(EUsernamePasswordLoginState.LoggedIn);
                    break;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The client subscription is dropped before the subject is disposed, because OnNext on a
        /// disposed BehaviorSubject throws ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.stateSubscription.Dispose();
                this.observableState.Dispose();
            }
        }

        #endregion
    }
}
