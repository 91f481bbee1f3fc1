/*
 * Wraps a REST API so that every request sent through it carries the account's credentials and a
 * fixed set of query options. Each Execute overload first runs PrepareRequest. That step moves any
 * query string in the request URL into separate parameters, drops copies of the session-controlled
 * ones, and adds fresh values read from the shared credentials under a lock. The session disposes
 * the REST API when it is itself disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{


    public class TuneInSession : IStreamingServiceSession, IDisposable
    {
        /// <summary>
        /// The session disposes this REST API in Dispose, so the caller hands over ownership when
        /// constructing it.
        /// </summary>
        private readonly IRestApi iRestApi;
        /// <summary>
        /// Guards every read and write of iCredentials, so concurrent requests see a consistent
        /// username, password and flag.
        /// </summary>
        private readonly object   iLock;
        /// <summary>
        /// Held by reference, so changes made through the session's setters also show on the
        /// caller's credentials object.
        /// </summary>
        private TuneInCredentials iCredentials;

        public TuneInSession(IRestApi aRestApi, string aApplicationToken, TuneInCredentials aCredentials)
        {
            iRestApi    = aRestApi;
            iCredentials    = aCredentials;
            iLock = new object();
        }

        public bool IsAuthenticated { get { lock(iLock) { return iCredentials.IsAuthenticated; } } }
        public string Username {
            get { lock(iLock) { return iCredentials.Username; }  }
            set { lock(iLock) { iCredentials.Username = value; }  }
        }
        public string Password
        {
            // Setting a password also marks the credentials authenticated. PrepareRequest sends
            // the password only when that flag is set and the caller asks for it.
            set { lock (iLock) { iCredentials.Password = value; iCredentials.IsAuthenticated = true; } }
        }

        public string AccessToken
        {
            get { lock (iLock) { return iCredentials.AccessToken; } }
        }

        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken)
        {
            return Execute(request, cancellationToken, false);
        }

        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken, bool apasswordRequired)
        {
            // Set up Params and Headers common to all session requests
            PrepareRequest(request, apasswordRequired);
            // NotOnCanceled makes the returned task canceled when the inner call is canceled. A
            // fault is rethrown, so the returned task faults with an AggregateException that wraps
            // the inner task's AggregateException.
            return iRestApi.Execute(request, cancellationToken, true).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                    throw aTask.Exception;
                return aTask.Result;
            },
            cancellationToken,
            TaskContinuationOptions.NotOnCanceled,
            TaskScheduler.Default);
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken)
        {
            return Execute<T>(request, cancellationToken, false);
        }

        /// <summary>
        /// Unlike the untyped overload, this returns the REST API's task directly, so faults and
        /// cancellation reach the caller as that task reports them.
        /// </summary>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken, bool passwordRequired)
        {
            PrepareRequest(request, passwordRequired);
            return iRestApi.Execute<T>(request, cancellationToken, true);
        }

        /// <summary>
        /// Changes the request in place and must run before it is sent, because it reduces the URL
        /// to its path and rebuilds the query from parameters.
        /// </summary>
        internal void PrepareRequest(IRestRequest request, bool passwordRequired)
        {
            // Query names the session controls. Copies taken from a link are removed and then
            // rewritten below where they apply.
            var removeQueryStrings = new List<string>{"partnerId", "render", "username", "locale", "formats"};

            var urlSplit = request.Url.Split(new char[] {'?'});
            request.WithUrl(urlSplit[0]);
            // Only a URL with exactly one '?' has its query moved into parameters, and each pair
            // must contain '=' because its value is read from the second part. Example:
            // Browse.ashx?id=42&render=xml becomes Browse.ashx with parameters id=42 and
            // render=xml.
            if (urlSplit.Length == 2)
            {
                urlSplit = urlSplit[1].Replace("?", string.Empty).Split(new char[] { '&' });
                foreach (var urlParam in urlSplit)
                {
                    var param = urlParam.Split(new char[] { '=' });
                    // The link's values are already escaped, and the REST layer escapes them again.
                    request.AddQueryString(param[0], Uri.UnescapeDataString(param[1]));
                }
            }

            // Removes at most one matching parameter per name, so in the example render=xml is
            // dropped before render=json is added.
            foreach (var parm in removeQueryStrings)
            {
                if (request.Parameters.Any(p => p.Id == parm))
                { 
                    request.RemoveRequestParameter(request.Parameters.FirstOrDefault(p => p.Id == parm));
                }
            }
            lock (iLock)
            {
                if (!string.IsNullOrEmpty(iCredentials.Username))
                {
                    request.AddQueryString("username", iCredentials.Username);
                }
                // Both conditions must hold; on bools the non-short-circuit & gives the same
                // result as &&.
                if (iCredentials.IsAuthenticated & passwordRequired)
                {
                    request.AddQueryString("password", iCredentials.Password);
                }
                request.AddQueryString("partnerId", iCredentials.AccessToken);
                request.AddQueryString("render", "json");
                request.AddQueryString("locale", iCredentials.Locale);

                // The URL now holds only the path, so these exact comparisons match only when it
                // is the bare endpoint name. Only those three endpoints get the formats list.
                if (request.Url == "Browse.ashx" || request.Url == "Describe.ashx" || request.Url == "Search.ashx")
                {
                    request.AddQueryString("formats", "mp3,aac,ogg,hls");
                }
            }

            request.AddHeader("Accept-Encoding", "gzip,deflate");
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passing true disposes the owned REST API.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)iRestApi).Dispose();
            }
        }
    }
}
