/*
 * Turns a credentials subscription into an async login/logout authenticator. Both operations read
 * or clear the subscription on the watchable thread and bridge the result back to a task. Login
 * completes a TaskCompletionSource with the stored credential data and the service's login result.
 * Logout blocks a thread-pool task until the clear finishes or the token is cancelled.
 */
using System;
using CyreTro.Os.App;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public class CredentialsSubscriptionAuthenticator : IStreamingServiceAuthenticator<CredentialsLoginResult>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsServiceSubscription iCredentialsSubscription;
        /// <summary>
        /// True until the first Login call reaches the login step. After that every call uses
        /// ReLogin.
        /// </summary>
        private bool iFirstLogin;

        public CredentialsSubscriptionAuthenticator(IWatchableThread aWatchableThread, ICredentialsServiceSubscription aCredentialsSubscription)
        {
            iWatchableThread = aWatchableThread;
            iCredentialsSubscription = aCredentialsSubscription;
            iFirstLogin = true;
        }

        public Task<CredentialsLoginResult> Login(CancellationToken aCancellationToken)
        {
            var tcs = new TaskCompletionSource<CredentialsLoginResult>();
            // Cancelling the token completes the returned task as cancelled, even while the
            // scheduled work is still pending.
            var tokenWatcher = aCancellationToken.Register(() => { tcs.SetCanceled(); });

            // Credentials are read on the watchable thread. If the token is already cancelled when
            // this runs, nothing is done and the registration above has completed the task.
            iWatchableThread.Schedule(() =>
            {
                if (!aCancellationToken.IsCancellationRequested)
                {
                    var credentials = iCredentialsSubscription.Credentials.Value;
                    // Only username/password credentials are handled; the cast below relies on
                    // this assertion.
                    Do.Assert(credentials.Type == ECredentialsType.eUsernamePassword, "Invalid credentials type given.");

                    var upCredentials = credentials as IPasswordCredentials;

                    // Unavailable, disabled or empty credentials fail the task with
                    // InvalidCredentialsException without calling the service.
                    if (!upCredentials.Available || !upCredentials.Enabled || String.IsNullOrEmpty(upCredentials.Data))
                    {
                        tokenWatcher.Dispose();
                        tcs.SetException(new InvalidCredentialsException(String.Format("Login with invalid credentials (available:{0}, enabled:{1}, data:{2}).",
                                                                                        upCredentials.Available, upCredentials.Enabled, upCredentials.Data)));
                    }
                    else
                    {
                        var result = new CredentialsLoginResult();
                        result.Data = upCredentials.Data;

                        Func<Task<string>> loginFunc = () => iCredentialsSubscription.ReLogin();

                        // The flag is cleared before the login completes. A failed or cancelled
                        // first login still makes later calls use ReLogin.
                        var firstLogin = iFirstLogin;
                        if (firstLogin)
                        {
                            iFirstLogin = false;
                            loginFunc = () => iCredentialsSubscription.Login();
                        }

                        // The continuation is tied to the token. Once cancellation is requested it
                        // does nothing, leaving the registration as the only completion.
                        loginFunc().ContinueWith(t =>
                        {
                            if (!aCancellationToken.IsCancellationRequested)
                            {
                                if (t.IsCanceled)
                                {
                                    tokenWatcher.Dispose();
                                    tcs.SetCanceled();
                                }
                                else if (!t.IsFaulted)
                                {
                                    result.LoginResult = t.Result;
                                    tokenWatcher.Dispose();
                                    tcs.SetResult(result);
                                }
                                else
                                {
                                    tokenWatcher.Dispose();
                                    // The AggregateException is unwrapped so callers see the
                                    // service's own exception.
                                    tcs.SetException(t.Exception.InnerException);
                                }
                            }
                        }, aCancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
                    }
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Clear is started on the watchable thread and its continuation records any fault or
        /// cancellation in error. The waiting thread then rethrows that error.
        /// </summary>
        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return Task.Run(() => {
                // Clear our credentials.
                var waitHandle = new ManualResetEvent(false);
                Exception error = null;
                iWatchableThread.Schedule(() =>
                {
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        iCredentialsSubscription.Clear().ContinueWith((t) =>
                        {
                            if (t.IsFaulted)
                            {
                                error = t.Exception.InnerException;
                            }
                            else if (t.IsCanceled)
                            {
                                error = new TaskCanceledException();
                            }
                            waitHandle.Set();
                        }, aCancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
                    }
                });

                // Wakes when the clear continuation signals or when the token is cancelled,
                // whichever comes first.
                WaitHandle.WaitAny(new[] { waitHandle, aCancellationToken.WaitHandle });

                if (error != null)
                {
                    throw error;
                }

                // A cancellation seen after waking is reported as TaskCanceledException even if
                // the clear also finished.
                if (aCancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
            }, aCancellationToken);
        }
    }

    internal class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string aMessage) : base(aMessage)
        {
        }
    }
}
