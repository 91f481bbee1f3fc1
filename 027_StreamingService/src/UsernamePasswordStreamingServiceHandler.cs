/*
 * Tracks the login of a username/password streaming service through a credentials service
 * subscription. It publishes the login state, an enabled flag and the current username as
 * BehaviorSubjects, which replay their latest value to new subscribers. Each incoming subscription
 * installs a watcher on its credentials, and every credentials update is mapped by
 * OnCredentialsChanged onto those three values. Login can verify first through
 * ICredentialsVerifier, then sets and logs in on the subscription and runs the login callback.
 * Login, Relogin, Logout and Enable need a subscription to have arrived first. A five-second timer
 * reports LoginError when logged-in credentials arrive without data and no further update follows.
 */
namespace StreamingService
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Newtonsoft.Json.Linq;

    using CyreTro.MediaEndpoint.Support;
    using CyreTro.Os.App;

    using meldaTo;

    internal class UsernamePasswordStreamingServiceHandler : IUsernamePasswordHandlerInternal, IUsernamePasswordStreamingServiceHandler
    {
        /// <summary>
        /// This is the message used by the assertions that a credentials subscription has arrived
        /// before an operation runs.
        /// </summary>
        private const string kNoSubscription = "No active subscription";

        /// <summary>
        /// The timer waits 5000 ms, that is five seconds, for credentials that have a username and
        /// password but no Data. If no update arrives in that time, OnLoginTimedOut publishes
        /// LoginError.
        /// </summary>
        private static readonly TimeSpan kLoginTimeout = TimeSpan.FromMilliseconds(5000);

        private readonly meldaTo.ILog log;

        /// <summary>
        /// The timer is armed only in OnCredentialsChanged. It is cancelled at the start of every
        /// credentials update and in Dispose.
        /// </summary>
        private readonly SafeTimer loginTimeout;

        private readonly IDisposable subscriptionWatcher;

        private readonly Func<string, Task> onSuccessfulLogin;

        private readonly Func<string, Task> onSuccessfulLogout;

        private readonly IDisposable verboseLoggingSubscription;

        private readonly System.Reactive.Subjects.BehaviorSubject<bool> observableEnabled;

        private readonly ICredentialsVerifier credentialsVerifier;

        private readonly System.Reactive.Subjects.BehaviorSubject<string> observableUsername;

        /// <summary>
        /// This function is applied to the credentials' Data before logging; every other field is
        /// logged as received.
        /// </summary>
        private readonly Func<string, string> obfuscateDSCredentialData;

        private readonly UsernamePasswordBackedEndpointFactory endpointFactory;

        private readonly System.Reactive.Subjects.BehaviorSubject<EUsernamePasswordLoginState> observableState;

        /// <summary>
        /// These hold the values last passed to Login. OnCredentialsChanged uses them to resubmit a
        /// login when an update lacks a username or password. Logout and a failed verification
        /// clear them.
        /// </summary>
        private string setUsername;

        private string setPassword;

        /// <summary>
        /// This watches the current subscription's credentials. It is disposed and replaced on
        /// every subscription change.
        /// </summary>
        private IDisposable currentSubscriptionWatcher;

        /// <summary>
        /// This is the latest credentials update, cast to IPasswordCredentials. CreateEndpoint and
        /// Logout read it.
        /// </summary>
        private IPasswordCredentials currentCredentials;

        private ICredentialsServiceSubscription currentSubscription;

        public UsernamePasswordStreamingServiceHandler(
            meldaTo.ILog log,
            ICredentialsVerifier credentialsVerifier,
            IObservable<bool> observableVerboseLogging,
            UsernamePasswordBackedEndpointFactory endpointFactory,
            Func<string, string> obfuscateDSCredentialData,
            Func<string, Task> onSuccessfulLogin,
            Func<string, Task> onSuccessfulLogout,
            IObservable<ICredentialsServiceSubscription> observableCredentialsServiceSubscription)
        {
            this.log = log;
            this.endpointFactory = endpointFactory;
            this.credentialsVerifier = credentialsVerifier;
            this.obfuscateDSCredentialData = obfuscateDSCredentialData;
            this.onSuccessfulLogin = onSuccessfulLogin;
            this.onSuccessfulLogout = onSuccessfulLogout;

            this.loginTimeout = new SafeTimer(this.OnLoginTimedOut);
            this.observableEnabled = new System.Reactive.Subjects.BehaviorSubject<bool>(false);
            this.observableUsername = new System.Reactive.Subjects.BehaviorSubject<string>(string.Empty);
            this.observableState = new System.Reactive.Subjects.BehaviorSubject<EUsernamePasswordLoginState>(EUsernamePasswordLoginState.Waiting);

            // The subjects are created above before this call, so they already exist if the source
            // delivers a subscription synchronously during Subscribe.
            this.subscriptionWatcher = observableCredentialsServiceSubscription.Subscribe(this.OnCredentialsSubscriptionChanged);

            if (observableVerboseLogging != null)
            {
                // Only LogTrace reads this flag. With no observable supplied, verbose tracing
                // stays off.
                this.verboseLoggingSubscription = observableVerboseLogging.Subscribe(x => this.VerboseLogging = x);
            }
        }

        private bool VerboseLogging { get; set; } = false;

        public IObservable<string> CurrentUsername => this.observableUsername;

        public IObservable<EUsernamePasswordLoginState> State => this.observableState;

        public Task<bool> Login(
            string username,
            string password,
            bool verifyFirst = true)
        {
            Do.Assert(this.currentSubscription != null, kNoSubscription);

            // The values are stored before verification so that a later credentials update can
            // resubmit them even while verification is pending.
            this.setUsername = username;
            this.setPassword = password;

            // LoggingIn is published before any asynchronous work starts. A verifier that faults
            // or is cancelled returns false below without changing this state.
            this.observableState.OnNext(EUsernamePasswordLoginState.LoggingIn);

            if (verifyFirst)
            {
                // ContinueWith produces a Task<Task<bool>>. Unwrap flattens it so the caller gets
                // the result of whichever follow-up branch ran.
                return this.Verify(username, password)
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted || t.IsCanceled)
                        {
                            this.log.With(nameof(UsernamePasswordStreamingServiceHandler), nameof(Login)).Write("Failed to verify credentials for service.");
                            return Task.FromResult(false);
                        }

                        // A true result sets credentials and logs in. A false result clears the
                        // stored values and publishes InvalidDetails.
                        return t.Result
                            ? this.OnValidCredentialsVerified(username, password)
                            : this.OnInvalidCredentialsVerified();
                    }).Unwrap();
            }

            // With verifyFirst false the verifier is skipped. OnCredentialsChanged uses this path
            // to resubmit stored values.
            return this.OnValidCredentialsVerified(username, password);
        }

        public Task Relogin()
        {
            Do.Assert(this.currentSubscription != null, kNoSubscription);

            return this.currentSubscription.ReLogin();
        }

        public Task Logout()
        {
            Do.Assert(this.currentSubscription != null, kNoSubscription);

            // The username is captured before the clear because the logout callback needs it. It
            // falls back to "Unknown" when no credentials have arrived.
            string currentUsername = this.currentCredentials?.Username ?? "Unknown";

            this.setUsername = string.Empty;
            this.setPassword = string.Empty;

            // With NotOnCanceled and NotOnFaulted, a failed or cancelled Clear skips
            // onSuccessfulLogout and the returned task ends cancelled. ExecuteSynchronously runs
            // the callback on the thread that completes Clear.
            return this.currentSubscription.Clear()
                .ContinueWith(_ => this.onSuccessfulLogout.Invoke(currentUsername), TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted)
                .Unwrap();
        }

        public Task<bool> Verify(string username, string password)
        {
            // Whitespace counts as missing. For example, username "alice" with password " "
            // returns false without calling the verifier.
            bool hasUsername = !string.IsNullOrWhiteSpace(username);
            bool hasPassword = !string.IsNullOrWhiteSpace(password);

            if (!hasUsername || !hasPassword)
            {
                this.LogTrace(nameof(this.Verify), "Username or Password is empty.");

                return Task.FromResult(false);
            }

            return this.credentialsVerifier.Verify(username, password);
        }

        public IObservable<bool> EnabledState => this.observableEnabled;

        public Task Enable()
        {
            Do.Assert(this.currentSubscription != null, kNoSubscription);

            // EnabledState is not changed here. It is published only from subscription changes and
            // credentials updates.
            return this.currentSubscription.SetEnabled(true);
        }

        /// <summary>
        /// Bridges the callback-based endpoint factory to a Task.
        /// </summary>
        public Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken)
        {
            Do.Assert(this.currentCredentials != null, "Attempting to create endpoint without any credentials.");
            Do.Assert(this.currentSubscription != null, "Atetmpting to create endpoint without a subscription.");

            var tcs = new TaskCompletionSource<IProxyMediaEndpoint>();
            // Cancellation, the success callback and the failure callback all use TrySet, so
            // whichever happens first decides the task and later calls are ignored.
            CancellationTokenRegistration cancellationWatcher = cancellationToken.Register(() => tcs.TrySetCanceled());

            this.endpointFactory.Invoke(this.currentCredentials, this.currentSubscription, cancellationToken, ep => tcs.TrySetResult(ep), ex => tcs.TrySetException(ex));

            // The cancellation registration is released once the task finishes in any way, so a
            // completed request no longer reacts to the token.
            tcs.Task.ContinueWith(_ => cancellationWatcher.Dispose());

            return tcs.Task;
        }

        private void OnCredentialsSubscriptionChanged(ICredentialsServiceSubscription incomingSubscription)
        {
            // The old watcher is disposed first so that updates from a previous subscription stop
            // arriving before the field is reassigned.
            this.currentSubscriptionWatcher?.Dispose();
            this.currentSubscriptionWatcher = null;

            this.currentSubscription = incomingSubscription;

            // A null subscription resets all three published values to Waiting, disabled and an
            // empty username.
            if (incomingSubscription == null)
            {
                this.observableState.OnNext(EUsernamePasswordLoginState.Waiting);
                this.observableEnabled.OnNext(false);
                this.observableUsername.OnNext(string.Empty);
            }
            else
            {
                this.currentSubscriptionWatcher =
                    this.currentSubscription.Credentials.CreateWatcher(this.OnCredentialsChanged);
            }
        }

        private void OnCredentialsChanged(ICredentials credentials)
        {
            // Any other credentials type leaves the field null and throws out of the watcher
            // callback.
            this.currentCredentials = credentials as IPasswordCredentials;

            if (this.currentCredentials == null)
            {
                throw new Exception("Invalid credentials type given to us.");
            }

            // Every update stops a pending timeout, even one that leaves the state unresolved. The
            // branch below re-arms the timer if data is still missing.
            this.loginTimeout.Cancel();

            this.LogCredentials(this.currentCredentials);

            // The checks run in order Active, Available, Enabled. For example, credentials that
            // are both inactive and unavailable give Waiting, not NotSupported.
            if (!this.currentCredentials.Active)
            {
                this.observableState.OnNext(EUsernamePasswordLoginState.Waiting);
                this.observableEnabled.OnNext(false);
                this.observableUsername.OnNext(string.Empty);
            }
            else if (!this.currentCredentials.Available)
            {
                this.observableEnabled.OnNext(false);
                this.observableUsername.OnNext(string.Empty);
                this.observableState.OnNext(EUsernamePasswordLoginState.NotSupported);
            }
            else if (!this.currentCredentials.Enabled)
            {
                this.observableEnabled.OnNext(false);
                this.observableUsername.OnNext(string.Empty);
                this.observableState.OnNext(EUsernamePasswordLoginState.Waiting);
            }
            else
            {
                this.observableEnabled.OnNext(true);

                bool hasUsername = !string.IsNullOrEmpty(this.currentCredentials.Username);
                // Password here is a flag for whether a password is present, not the password
                // text.
                bool hasPassword = this.currentCredentials.Password;
                bool hasStatus = !string.IsNullOrEmpty(this.currentCredentials.Status);
                bool hasData = !string.IsNullOrEmpty(this.currentCredentials.Data);

                this.observableUsername.OnNext(this.currentCredentials.Username);

                // With a username and password present: no status plus data gives LoggedIn; no
                // status and no data gives Waiting and starts the timer; a status gives
                // InvalidDetails or LoginError depending on IsInvalidLogin.
                if (hasUsername && hasPassword)
                {
                    if (!hasStatus)
                    {
                        if (hasData)
                        {
                            this.observableState.OnNext(EUsernamePasswordLoginState.LoggedIn);
                        }
                        else
                        {
                            // wait, we might get more updates later.
                            // user is logged in. Wait for data.
                            this.loginTimeout.FireIn(kLoginTimeout);

                            this.observableState.OnNext(EUsernamePasswordLoginState.Waiting);

                            this.log.With(nameof(UsernamePasswordStreamingServiceHandler),
                                    nameof(this.OnCredentialsChanged))
                                .Write("Credentials object has no user token. Waiting for further updates...");
                        }
                    }
                    else
                    {
                        if (this.IsInvalidLogin(this.currentCredentials.Status))
                        {
                            this.observableState.OnNext(EUsernamePasswordLoginState.InvalidDetails);
                        }
                        else
                        {
                            this.observableState.OnNext(EUsernamePasswordLoginState.LoginError);
                        }
                    }
                }
                else
                {
                    // When the credentials lack a username or password, any values stored by an
                    // earlier Login are resubmitted without verification. Otherwise the state is
                    // NoDetails.
                    bool hasSetUsername = !string.IsNullOrEmpty(this.setUsername);
                    bool hasSetPassword = !string.IsNullOrEmpty(this.setPassword);

                    if (hasSetUsername && hasSetPassword)
                    {
                        this.observableState.OnNext(EUsernamePasswordLoginState.LoggingIn);
                        // The returned task is not awaited. Its outcome shows up only through the
                        // published state and later credentials updates.
                        this.Login(this.setUsername, this.setPassword, false);
                    }
                    else
                    {
                        this.observableState.OnNext(EUsernamePasswordLoginState.NoDetails);
                    }
                }
            }
        }

        /// <summary>
        /// A status that looks like JSON is read for a numeric code, and a value from 400 to 499
        /// means invalid details. For example, {"code":401} gives true, {"status":500} gives false,
        /// and {} leaves 0, giving false. Any other text falls back to a substring check.
        /// </summary>
        private bool IsInvalidLogin(string status)
        {
            this.LogTrace(nameof(this.IsInvalidLogin), "Checking status for invalid login: " + status);

            if (string.IsNullOrEmpty(status))
            {
                return false;
            }

            // Trim lets JSON with leading whitespace still take the parsing path.
            if (status.Trim().StartsWith("{"))
            {
                // Attenpt JSON format parsing
                try
                {
                    int statusCode = 0;
                    JObject statusObj = JObject.Parse(status);

                    // When both keys are present, "code" wins over "status".
                    if (statusObj.ContainsKey("code"))
                    {
                        statusCode = statusObj.Value<int>("code");

                    } else if (statusObj.ContainsKey("status"))
                    {
                        statusCode = statusObj.Value<int>("status");
                    }

                    return statusCode >= 400 && statusCode < 500;

                }
                catch
                {
                    // This path also catches a value that cannot convert to int. For example,
                    // {"code":"abc"} falls back to the substring check.
                    this.LogTrace(nameof(this.IsInvalidLogin), "Failed to parse status. Reverting back to string checking.");

                    return this.ParseInvalidLoginFromRawString(status);
                }
            }

            return this.ParseInvalidLoginFromRawString(status);
        }

        private bool ParseInvalidLoginFromRawString(string status)
        {
            // Lowercasing makes the match case-insensitive, so "Login Error: bad password" gives
            // true.
            return status.ToLowerInvariant().Contains("login error");
        }

        /// <summary>
        /// This runs only when the timer armed in OnCredentialsChanged fires without an intervening
        /// credentials update.
        /// </summary>
        private void OnLoginTimedOut()
        {
            this.observableState.OnNext(EUsernamePasswordLoginState.LoginError);

            this.log.With(nameof(UsernamePasswordStreamingServiceHandler), nameof(this.OnLoginTimedOut))
                .Write("Waited for update from system after a login. Reporting login error.");
        }

        private void LogCredentials(IPasswordCredentials credentials)
        {
            // Password is a flag, so only its presence is written. Data is passed through the
            // injected function first.
            string message = $"credentials: Active:{credentials.Active}, Available:{credentials.Available}, " +
                             $"Data:{this.obfuscateDSCredentialData(credentials.Data)}, Enabled:{credentials.Enabled}, Password:{credentials.Password}, Status:{credentials.Status}, Username:{credentials.Username}";

            this.log.With(nameof(UsernamePasswordStreamingServiceHandler), nameof(this.LogCredentials))
                .Write(message);
        }

        private void LogTrace(string caller, string mesasge)
        {
            // Trace output is written only while the verbose-logging observable last produced
            // true.
            if (this.VerboseLogging)
            {
                this.log.With(nameof(UsernamePasswordStreamingServiceHandler), caller)
                    .Write(mesasge);
            }
        }

        private void LogTrace(string caller, string message, Exception ex)
        {
            if (this.VerboseLogging)
            {
                this.log.With(nameof(UsernamePasswordStreamingServiceHandler), caller)
                    .Write(message, ex);
            }
        }

        private Task<bool> OnInvalidCredentialsVerified()
        {
            // The stored values are cleared so that OnCredentialsChanged does not resubmit
            // credentials the verifier rejected.
            this.setUsername = string.Empty;
            this.setPassword = string.Empty;

            this.observableState.OnNext(EUsernamePasswordLoginState.InvalidDetails);
            return Task.FromResult(false);
        }

        private async Task<bool> OnValidCredentialsVerified(string username, string password)
        {
            try
            {
                // The steps run in order: set credentials, log in, then the login callback. An
                // exception from any of them, including the callback, publishes LoginError and
                // returns false.
                await this.currentSubscription.Set(username, password);
                await this.currentSubscription.Login();
                await this.onSuccessfulLogin.Invoke(username);

                return true;
            }
            catch (Exception ex)
            {
                this.observableState.OnNext(EUsernamePasswordLoginState.LoginError);

                this.log.With(nameof(UsernamePasswordStreamingServiceHandler),
                        nameof(this.OnValidCredentialsVerified))
                    .Write("Failed to log DS in corrected.", ex.GetBaseException());

                return false;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The source of new subscriptions and the credentials watcher are stopped and the
                // timer is cancelled before the subjects are disposed. None of them can then push
                // into a disposed subject.
                this.subscriptionWatcher.Dispose();

                this.currentSubscriptionWatcher?.Dispose();
                this.currentSubscriptionWatcher = null;

                this.loginTimeout.Cancel();
                this.loginTimeout.Dispose();

                this.verboseLoggingSubscription?.Dispose();

                this.observableState.Dispose();
                this.observableEnabled.Dispose();
                this.observableUsername.Dispose();

                // The verifier is disposed here along with everything else this handler created or
                // subscribed to.
                this.credentialsVerifier.Dispose();
            }
        }
    }
}
