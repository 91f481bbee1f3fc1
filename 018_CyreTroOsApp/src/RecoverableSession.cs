/*
 * Keeps at most one session and remembers only the latest request and its error callback. Each
 * public query becomes a request that calls the session and then hands the session's Snapshot to
 * the caller's callback. Run uses the current session if there is one, else starts creating one;
 * when creation completes, the newest stored request runs on it. A null session or a session error
 * goes to Failed, which collects the errors since the last request and creates the session again
 * until more than iRetries have failed. No field is locked.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Keeps a session on an endpoint and runs the latest request on it. When the session fails,
    /// or cannot be made, it is made again and the request rerun, up to the given number of
    /// retries; then the errors go to the request's error callback. Use on the watchable thread.
    /// </summary>
    public class RecoverableSession : IRecoverableSession
    {
        private readonly IProxyMediaEndpoint iEndpoint;
        private readonly string iId;
        private readonly string[] iLocale;
        private readonly uint iRetries;
        private readonly List<Exception> iErrors;
        private IMediaEndpointSession iSession;
        private Action<IMediaEndpointSession> iRequest;
        private Action<AggregateException> iError;
        private bool iCreating;
        private bool iDisposed;

        public RecoverableSession(IProxyMediaEndpoint aEndpoint, string aId, string[] aLocale, uint aRetries)
        {
            iEndpoint = aEndpoint;
            iId = aId;
            iLocale = aLocale;
            iRetries = aRetries;
            iErrors = new List<Exception>();
        }

        public void List(ITag aTag, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError)
        {
            Run(s => s.List(aTag, () => aCallback(s.Snapshot)), aError);
        }

        public void Browse(IMediaDatum aDatum, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError)
        {
            Run(s => s.Browse(aDatum, () => aCallback(s.Snapshot)), aError);
        }

        public void Link(ITag aTag, string aValue, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError)
        {
            Run(s => s.Link(aTag, aValue, () => aCallback(s.Snapshot)), aError);
        }

        public void Search(string aValue, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError)
        {
            Run(s => s.Search(aValue, () => aCallback(s.Snapshot)), aError);
        }

        /// <summary>
        /// A search within one tag: the session's Match.
        /// </summary>
        public void Search(ITag aTag, string aValue, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError)
        {
            Run(s => s.Match(aTag, aValue, () => aCallback(s.Snapshot)), aError);
        }

        private void Run(Action<IMediaEndpointSession> aRequest, Action<AggregateException> aError)
        {
            // Overwriting the stored request means a request made while a session is still being
            // created replaces the earlier one; only the latest runs.
            iRequest = aRequest;
            iError = aError;
            // The error count restarts with each request. With iRetries 2, failures one and two
            // each trigger another creation, and the third sends all three exceptions to aError.
            iErrors.Clear();
            if (iSession != null)
            {
                // If this session later fails, its Error handler drops it and a new one is made,
                // which reruns the stored request.
                aRequest(iSession);
            }
            else
            {
                Create();
            }
        }

        private void Create()
        {
            // A creation already under way will run the newest stored request when it finishes, so
            // a second one is not started.
            if (iCreating)
            {
                return;
            }
            iCreating = true;
            iEndpoint.CreateSession(iId, aSession =>
            {
                iCreating = false;
                // A session that arrives after Dispose is released and no request runs on it.
                if (iDisposed)
                {
                    aSession?.Dispose();
                }
                else if (aSession == null)
                {
                    Failed(new Exception("Failed to create session " + iId));
                }
                else
                {
                    iSession = aSession;
                    aSession.Error = e =>
                    {
                        // Errors from a session that has already been replaced or dropped are
                        // ignored, so one session cannot be reported or disposed twice.
                        if (iSession == aSession)
                        {
                            iSession = null;
                            aSession.Dispose();
                            Failed(e);
                        }
                    };
                    // Runs the request stored when creation completes, which may be newer than the
                    // one that started it.
                    iRequest?.Invoke(aSession);
                }
            }, iLocale);
        }

        private void Failed(Exception aError)
        {
            iErrors.Add(aError);
            if (iErrors.Count <= iRetries)
            {
                Create();
            }
            else
            {
                // After giving up there is no session, so the next request starts creation afresh.
                iError?.Invoke(new AggregateException(iErrors.ToArray()));
            }
        }

        public void Dispose()
        {
            iDisposed = true;
            iSession?.Dispose();
            iSession = null;
        }
    }
}
