/*
 * Wraps a REST client so every request carries the current session's credentials and recovers once
 * from an expired login. Each Execute first rewrites the request's session parameters from the
 * stored credentials and sends it. On an authentication failure it calls ReAuthenticate, which
 * shares one login task among concurrent callers and swaps in the new credentials; the request is
 * then re-stamped and sent once more. The lock guards both the credentials and the pending login
 * task, so credential reads, swaps and the login hand-off never interleave.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class TidalSession : IStreamingServiceSession, IDisposable
    {
        /// <summary>
        /// Login shared by every request that fails authentication at the same time; null when no
        /// login is running.
        /// </summary>
        Task<TidalCredentials> iReauthenticateTask;
        readonly IRestApi iRestApi;
        TidalCredentials iCredentials;
        readonly object iLock;
        readonly IStreamingServiceAuthenticator<TidalCredentials> iAuthenticator;


        public TidalSession(IRestApi aRestApi, TidalCredentials aCredentials, IStreamingServiceAuthenticator<TidalCredentials> aAuthenticator)
        {
            iRestApi = aRestApi;
            iAuthenticator = aAuthenticator;
            iCredentials = aCredentials;
            iLock = new object();
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);
            // The continuation runs on the default scheduler, so the blocking retry below ties up
            // a pool thread rather than the caller's context. With NotOnCanceled, a cancelled
            // request yields a cancelled task instead of reaching the retry.
            return iRestApi.Execute<T>(aRequest, aCancellationToken, true).ContinueWith(aTask => {

                if (aTask.IsFaulted)
                {
                    if (aTask.Exception.GetBaseException() is RestAuthenticationError)
                    {
                        ReAuthenticate(aCancellationToken);
                        // Parameters are stamped again so the retry carries the credentials
                        // ReAuthenticate just stored. The retry is made once, and a second failure
                        // faults the returned task.
                        AppendParameters(aRequest);
                        var result = iRestApi.Execute<T>(aRequest, aCancellationToken, true);
                        result.Wait();
                        return result.Result;
                    }
                    throw aTask.Exception;
                }
                return aTask.Result;

            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }


        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken)
        {
            AppendParameters(request);

            return iRestApi.Execute(request, cancellationToken, true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    // Besides authentication errors, a NotFoundError on a URL starting with
                    // sessions also triggers a fresh login, which the generic Execute does not do.
                    if (aTask.Exception.InnerException is RestAuthenticationError || (request.Url.StartsWith("sessions") && aTask.Exception.InnerException is NotFoundError))
                    {
                        ReAuthenticate(cancellationToken);
                        AppendParameters(request);

                        var result = iRestApi.Execute(request, cancellationToken, true);
                        result.Wait();
                        return result.Result;
                    }
                    throw aTask.Exception;
                }
                return aTask.Result;
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Get a new session id.
        /// </summary>
        void ReAuthenticate(CancellationToken aCancellationToken)
        {
            Task<TidalCredentials> task = null;
            lock (iLock)
            {
                if (iReauthenticateTask == null)
                {
                    iReauthenticateTask = iAuthenticator.Login(aCancellationToken);
                }
                task = iReauthenticateTask;
            }
            // The login is awaited outside the lock; the lock is then taken again so the task is
            // cleared once it has finished, letting a later expiry start a fresh login.
            try
            {
                // Wait blocks until the login finishes and rethrows its failure, which then
                // faults the retrying Execute.
                task.Wait();
            }
            finally
            {
                lock (iLock)
                {
                    if (iReauthenticateTask == task)
                    {
                        iReauthenticateTask = null;
                    }
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        iCredentials = task.Result;
                    }
                }
            }
        }

        void AppendParameters(IRestRequest request)
        {
            // Removing these first lets the same request be stamped again on retry without
            // carrying the old credentials; for each name only the first matching parameter is
            // removed.
            var sessionParmsToReplace = new List<string> { "sessionId", "countryCode", "token", "Authorization" };

            foreach (var parm in sessionParmsToReplace)
            {
                if (request.Parameters.Any(p => p.Id == parm))
                {
                    request.RemoveRequestParameter(request.Parameters.FirstOrDefault(p => p.Id == parm));
                }
            }

            lock (iLock)
            {
                // countryCode is added even when not authenticated. When authenticated, the token
                // goes into a sessionId query value or a Bearer Authorization header depending on
                // TokenType; otherwise it is omitted.
                request.AddQueryString("countryCode", iCredentials.CountryCode);
                if (iCredentials.IsAuthenticated)
                {
                    switch (iCredentials.TokenType)
                    {
                        case ETidalCredentialType.SessionId:
                            request.AddQueryString("sessionId", iCredentials.AccessToken);
                            break;
                        case ETidalCredentialType.OAuthToken:
                            request.AddHeader("Authorization", $"Bearer {iCredentials.AccessToken}");
                            break;
                    }
                }
            }
        }


        #region IStreamingServiceSession implementation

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

        public string UserId
        {
            get
            {
                lock (iLock)
                {
                    return iCredentials.UserId;
                }
            }
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The session owns the REST client passed to its constructor and disposes it, so that
        /// client must not be shared with anything that outlives the session.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                iRestApi.Dispose();
            }
        }

        #endregion
    }
}
