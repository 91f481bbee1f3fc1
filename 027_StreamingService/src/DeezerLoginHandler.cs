/*
 * Wraps the base login handler so the username it publishes carries a free-tier marker when the
 * logged-in account is detected as one. Username changes from the base handler and the account
 * flag both feed one builder, which pushes the combined text to subscribers of CurrentUsername.
 * Each login state change cancels any lookup still running. On LoggedIn it finds the root browse
 * item with id "flow", opens it and takes HasFixedNumberOfSkips as the flag; any other state
 * clears the flag. Dispose stops both subscriptions and any pending lookup.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using Ralvivel;
using Ralvivel.Objects;
using meldaTo;
using CyreTro.Os.App;
using StreamingService.Ralvivel;

namespace StreamingService
{
    internal class DeezerLoginHandler : RalvivelLoginHandler
    {
        /// <summary>
        /// Appended after a single space, so a user shown as "listener" on a free account appears
        /// as "listener (Deezer Free)".
        /// </summary>
        private const string kFreemiumMessage = "(Deezer Free)";
        
        private readonly ILog                     log;
        private readonly IRalvivelClient           client;
        private readonly IDisposable              usernameSubscription;
        private readonly IDisposable              loginStateSubscription;
        private readonly BehaviorSubject<string>  observableUsername;

        private bool               disposed;
        private bool               isFreemiumAccount;
        private string             currentUsername;
        /// <summary>
        /// Belongs to the latest login-state lookup; it is replaced on each state change and
        /// cancelled both there and in Dispose.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public DeezerLoginHandler(IRalvivelClient                 client,
                                  UsernamePasswordBackedEndpointFactory endpointFactory,
                                  ILog                           log) : base(client, endpointFactory)
        {
            this.log          = log;
            this.client       = client;

            disposed          = false;
            // Seeded with an empty string so a new subscriber sees a value at once, before the
            // base handler reports any username.
            observableUsername = new BehaviorSubject<string>(string.Empty);
            // Reads base.CurrentUsername explicitly because this class overrides that property to
            // return observableUsername; subscribing to the override would feed the subject its
            // own output.
            usernameSubscription =
                base.CurrentUsername
                    .DistinctUntilChanged()
                    .Subscribe(OnUsernameChanged);
            loginStateSubscription =
                State
                    .DistinctUntilChanged()
                    .Subscribe(OnLoginStateChanged);
        }

        public override IObservable<string> CurrentUsername => observableUsername;

        private void OnUsernameChanged(string newUsername)
        {
            currentUsername = newUsername;
            UpdateUsername();
        }

        private void UpdateFreemiumAccountState(bool isFreemium)
        {
            isFreemiumAccount = isFreemium;
            UpdateUsername();
        }

        /// <summary>
        /// Both inputs arrive here, so a new username or a flag change each re-emit the full text
        /// built from the latest stored pair.
        /// </summary>
        private void UpdateUsername()
        {
            var name        = new StringBuilder(512);
            name.Append(currentUsername);
            if (isFreemiumAccount)
            {
                name.Append(' ');
                name.Append(kFreemiumMessage);
            }
            observableUsername.OnNext(name.ToString());
        }

        /// <summary>
        /// Runs as async void from the subscription, so exceptions cannot reach a caller; the catch
        /// below logs them instead.
        /// </summary>
        private async void OnLoginStateChanged(EUsernamePasswordLoginState loginState)
        {
            // Cancels the previous lookup so a slow result for an earlier state cannot set the
            // flag after a newer state arrives.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource       = null;
            }
            tokenSource           = new CancellationTokenSource();
            if (loginState != EUsernamePasswordLoginState.LoggedIn)
            {
                // Any state other than LoggedIn drops the marker at once, with no network call.
                UpdateFreemiumAccountState(false);
                return;
            }
            var token             = tokenSource.Token;
            try
            {
                var contents        =
                    await client.GetRootBrowseTree(token);
                // SingleOrDefault throws if more than one item has id "flow"; that lands in the
                // catch and is logged like any other failure.
                var rawFlow          = contents.SingleOrDefault(x => x.ItemId == "flow");
                var hasFlowItem      = (rawFlow != null && rawFlow.Type == ERalvivelObjectType.Program);
                // Checked after each await because a newer state change may have cancelled this
                // token while the call was in flight.
                if (hasFlowItem && !token.IsCancellationRequested)
                {
                    var flowItem        = rawFlow.AsProgram();
                    var rawExpandedFlow = await client.GetContainerContents(flowItem.Url, token);
                    var hasExpendedFlow = (rawExpandedFlow != null && rawExpandedFlow.Type == ERalvivelObjectType.Program);
                    if (hasExpendedFlow && !token.IsCancellationRequested)
                    {
                        var expandedFlow      = rawExpandedFlow.AsProgram();
                        // If either lookup misses or a result is not a Program, the flag keeps its
                        // previous value.
                        UpdateFreemiumAccountState(expandedFlow.HasFixedNumberOfSkips);
                    }
                }
            }
            catch (Exception ex)
            {
                // After Dispose the cancelled lookup is expected to fail, so those errors are not
                // logged.
                if (!disposed)
                {
                    log
                        .With("DeezerLoginHandler", nameof(OnLoginStateChanged))
                        .Write("Failed to detect account type of the currently logged in user.", ex);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before cancelling so the pending lookup's failure is not logged.
                disposed = true;
                // Both subscriptions are dropped before the subject is disposed, so they route no
                // further values into it.
                loginStateSubscription?.Dispose();
                usernameSubscription?.Dispose();
                observableUsername?.Dispose();
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                    tokenSource.Dispose();
                    tokenSource = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
