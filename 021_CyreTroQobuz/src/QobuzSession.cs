/*
 * Wraps an IRestApi so that every request carries the application id and, when logged in, the user
 * token. If a request fails with an authentication error, it logs in again and retries that
 * request once. Both Execute overloads follow one flow: AppendParameters stamps the request, the
 * API call runs, and a continuation inspects any fault, calls ReAuthenticate and re-stamps the
 * same request before resending it. iLock guards the credentials and the shared login task, so
 * concurrent requests that fail together start a single login.
 */
using CyreTro.MediaEndpoint.Support;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Qobuz
{
    public class QobuzSession : IStreamingServiceSession, IDisposable
    {
        readonly IRestApi iRestApi;
        readonly object iLock;
        readonly IStreamingServiceAuthenticator<QobuzCredentials> iAuthenticator;
        readonly string iApplicationToken;

        /// <summary>
        /// Holds the login in progress, or null when none is running; it is set and cleared only
        /// under iLock.
        /// </summary>
        Task<QobuzCredentials> iReauthenticateTask;
        /// <summary>
        /// Replaced after a successful login; AppendParameters and IsAuthenticated read it under
        /// iLock.
        /// </summary>
        QobuzCredentials iCredentials;

        public QobuzSession(IRestApi aRestApi, string aApplicationToken, QobuzCredentials aCredentials, IStreamingServiceAuthenticator<QobuzCredentials> aAuthenticator)
        {
            iApplicationToken = aApplicationToken;
            iRestApi = aRestApi;
            iAuthenticator = aAuthenticator;
            iCredentials = aCredentials;

            iLock = new object();
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);

            // NotOnCanceled means a canceled first call leaves the returned task canceled instead
            // of reaching the retry logic.
            return iRestApi.Execute<T>(aRequest, aCancellationToken, checkResponseStatus: true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    // GetBaseException unwraps nested AggregateExceptions down to the root error.
                    if (aTask.Exception.GetBaseException() is RestAuthenticationError)
                    {
                        ReAuthenticate(aCancellationToken);
                        // Stamping again is needed because the request still carries the old user
                        // token.
                        AppendParameters(aRequest);

                        // The retry happens once and blocks this pool thread; if it fails again,
                        // Result throws and the returned task faults.
                        var result = iRestApi.Execute<T>(aRequest, aCancellationToken, checkResponseStatus: true);
                        result.Wait();
                        return result.Result;
                    }

                    // Any other fault is rethrown, so callers see it nested inside a further
                    // AggregateException.
                    throw aTask.Exception;
                }

                return aTask.Result;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);

            return iRestApi.Execute(aRequest, aCancellationToken, checkResponseStatus: true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    // Unlike the generic overload this checks only the direct inner exception.
                    if (aTask.Exception.InnerException is RestAuthenticationError)
                    {
                        ReAuthenticate(aCancellationToken);
                        AppendParameters(aRequest);

                        var result = iRestApi.Execute(aRequest, aCancellationToken, checkResponseStatus: true);
                        result.Wait();
                        return result.Result;
                    }

                    throw aTask.Exception;
                }

                return aTask.Result;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        void ReAuthenticate(CancellationToken aCancellationToken)
        {
            Task<QobuzCredentials> reauthenticateTask = null;

            lock (iLock)
            {
                if (iReauthenticateTask == null)
                {
                    // The login runs with the cancellation token of whichever caller started it,
                    // and later callers wait on that same task.
                    iReauthenticateTask = iAuthenticator.Login(aCancellationToken);
                }

                reauthenticateTask = iReauthenticateTask;
            }

            // Waits for the login outside the lock, so other session calls are not held up and
            // callers failing meanwhile share it; a failed login throws from Wait out of the retry
            // path.
            try
            {
                reauthenticateTask.Wait();
            }
            finally
            {
                lock (iLock)
                {
                    // The task is cleared only if no newer login has replaced it, so the next
                    // authentication failure starts a fresh login.
                    if (iReauthenticateTask == reauthenticateTask)
                    {
                        iReauthenticateTask = null;
                    }
                    // Credentials change only on success; a failed or canceled login keeps the old
                    // ones.
                    if (reauthenticateTask.Status == TaskStatus.RanToCompletion)
                    {
                        iCredentials = reauthenticateTask.Result;
                    }
                }
            }
        }

        void AppendParameters(IRestRequest request)
        {
            // Existing app_id and user_auth_token are removed first, so a retried request does not
            // send the old token beside the new one; only the first match of each name is removed.
            var parameterNames = new List<string> { "app_id", "user_auth_token" };

            foreach (var parm in parameterNames)
            {
                if (request.Parameters.Any(p => p.Id == parm))
                {
                    request.RemoveRequestParameter(request.Parameters.FirstOrDefault(p => p.Id == parm));
                }
            }

            lock (iLock)
            {
                request.AddQueryString("app_id", iApplicationToken);
                // When not authenticated, only app_id is sent.
                if (iCredentials.IsAuthenticated)
                {
                    request.AddQueryString("user_auth_token", iCredentials.UserAuthToken);
                }
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                lock (iLock)
                {
                    return iCredentials.IsAuthenticated;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the session disposes the IRestApi passed to its constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                iRestApi.Dispose();
            }
        }
    }
}
