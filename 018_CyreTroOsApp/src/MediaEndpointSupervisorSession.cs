/*
 * Runs one media endpoint session's requests and keeps its latest result in a MediaSupervisor.
 * Each List, Browse, Link, Match or Search call replaces the stored request with a closure and
 * runs it through Refresh, so only the last request is ever repeated. Every run cancels the
 * previous one and gives its callback a fresh token, so a late reply to an older run is ignored.
 * The first good snapshot creates the supervisor, and later snapshots update it.
 */
using System;
using System.Threading;
using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A session that MediaEndpointSupervisor made on a client. It keeps its last request, which
    /// Refresh and Resume run again; Suspend cancels it. Dispose hands the id back to be
    /// destroyed. Use on the client's thread.
    /// </summary>
    public class MediaEndpointSupervisorSession : IMediaEndpointSession
    {
        private readonly IMediaEndpointClient iClient;
        private readonly string iId;
        private readonly ILog iLog;
        private readonly Action<string> iDestroy;
        private MediaSupervisor<IMediaDatum> iSupervisor;
        private CancellationTokenSource iCancellation;
        private Action iRequest;
        private Action<Exception> iError;
        private bool iSuspended;

        /// <summary>
        /// The locale was given to the client when the session was made.
        /// </summary>
        public MediaEndpointSupervisorSession(IMediaEndpointClient aClient, string aId, string[] aLocale, ILog aLog, Action<string> aDestroy)
        {
            iClient = aClient;
            iId = aId;
            iLog = aLog;
            iDestroy = aDestroy;
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            // Null until the first successful reply has created the supervisor.
            get { return iSupervisor?.Snapshot.Value; }
        }

        public Action<Exception> Error
        {
            set { iError = value; }
        }

        public void List(ITag aTag, Action aCallback)
        {
            Request((t, c) => iClient.List(t, c, iId, aTag), aCallback);
        }

        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            Request((t, c) => iClient.Browse(t, c, iId, aDatum), aCallback);
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
            Request((t, c) => iClient.Link(t, c, iId, aTag, aValue), aCallback);
        }

        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            Request((t, c) => iClient.Match(t, c, iId, aTag, aValue), aCallback);
        }

        public void Search(string aValue, Action aCallback)
        {
            Request((t, c) => iClient.Search(t, c, iId, aValue), aCallback);
        }

        public void Suspend()
        {
            // Setting the flag before cancelling means an in-flight reply is dropped and Refresh
            // does nothing until Resume.
            iSuspended = true;
            Cancel();
        }

        public void Resume()
        {
            iSuspended = false;
            // If no request has been made yet, Resume only clears the flag.
            Refresh();
        }

        public void Refresh()
        {
            if (!iSuspended)
            {
                iRequest?.Invoke();
            }
        }

        private void Request(Action<CancellationToken, Action<IMediaClientSnapshot<IMediaDatum>>> aRequest, Action aCallback)
        {
            iClient.Assert();
            iRequest = () =>
            {
                Cancel();
                iCancellation = new CancellationTokenSource();
                var token = iCancellation.Token;
                aRequest(token, aSnapshot =>
                {
                    // Checked first, so a reply from a cancelled or replaced run never reaches the
                    // supervisor or the callbacks.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    // A null snapshot marks a failure: it is logged and passed to Error if one is
                    // set. aCallback is not called and the supervisor keeps its previous snapshot.
                    if (aSnapshot == null)
                    {
                        iLog.Write("Session {0}: request failed\n", iId);
                        iError?.Invoke(new Exception("Media endpoint request failed in session " + iId));
                        return;
                    }
                    if (iSupervisor == null)
                    {
                        iSupervisor = new MediaSupervisor<IMediaDatum>(iClient, aSnapshot);
                    }
                    else
                    {
                        iSupervisor.Update(aSnapshot);
                    }
                    aCallback();
                });
            };
            // While the session is suspended, the request is only stored and runs on Resume.
            Refresh();
        }

        private void Cancel()
        {
            iCancellation?.Cancel();
            iCancellation?.Dispose();
            iCancellation = null;
        }

        public void Dispose()
        {
            Cancel();
            // Clearing the request makes later Refresh or Resume calls do nothing before the id is
            // handed to iDestroy.
            iRequest = null;
            iSupervisor?.Dispose();
            iDestroy(iId);
        }
    }
}
