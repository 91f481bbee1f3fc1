/*
 * Keeps media endpoint sessions by id and passes suspend, resume and refresh calls on to them,
 * each under the dispose handler's lock. Sessions are created asynchronously through the client.
 * The callback stores the new session with the caller's marker and hands it back, or hands back
 * null when no id arrives. Each session gets DestroySession, which asks the client to destroy it
 * and schedules its removal from the dictionary. One token source gates new creations. Dispose
 * waits for the dictionary to empty, then asserts that Cancel has run before disposing the lock
 * holder and the token source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;
using meldaTo;

namespace CyreTro.Os
{
    // Manage the create/refresh/destroy cycle of all media session instances
    public class MediaEndpointSupervisor
    {
        private readonly string endpointMarker;
        private readonly meldaTo.ILog log;
        private readonly IMediaEndpointClient client;
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Keyed by the id returned from client.Create, and each entry pairs the caller's marker
        /// with its session; Dictionary.Add throws if the same id arrives twice.
        /// </summary>
        private readonly Dictionary<string, Marked<MediaEndpointSupervisorSession>> sessions;
        /// <summary>
        /// Shared by every Create, Destroy and Tabs request and never reset, so once Cancel has
        /// run, CreateSession only logs and returns.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        public MediaEndpointSupervisor(string endpointMarker, IMediaEndpointClient client, meldaTo.ILog log)
        {
            this.client = client;
            this.log = log;
            this.endpointMarker = endpointMarker;
            this.disposeHandler = new DisposeHandler();
            this.cancellationTokenSource = new CancellationTokenSource();
            this.sessions = new Dictionary<string, Marked<MediaEndpointSupervisorSession>>();
        }
        public void Suspend()
        {
            this.client.Assert();
            using(this.disposeHandler.Lock())
            {
                // Each registered session is visited while the lock is held; the same pattern is
                // used by Resume and Refresh.
                foreach(var kvp in sessions)
                {
                    kvp.Value.Value.Suspend();
                }
            }
        }
        public void Resume()
        {
            this.client.Assert();
            using(this.disposeHandler.Lock())
            {
                foreach(var kvp in sessions)
                {
                    kvp.Value.Value.Resume();
                }
            }
        }
        public void Refresh()
        {
            this.client.Assert();
            using(this.disposeHandler.Lock())
            {
                foreach(var kvp in sessions)
                {
                    kvp.Value.Value.Refresh();
                }
            }
        }
        public void Refresh(string aSession)
        {
            this.client.Assert();
            using(this.disposeHandler.Lock())
            {
                Marked<MediaEndpointSupervisorSession> marked;
                // An unknown session id is ignored without error.
                if(this.sessions.TryGetValue(aSession, out marked))
                {
                    marked.Value.Refresh();
                }
            }
        }

        public void Cancel()
        {
            using(this.disposeHandler.Lock())
            {
                this.cancellationTokenSource.Cancel();
            }
        }
        public void CreateSession(string aMarker, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
            this.client.Assert();
            // The token is read once, and the cancellation check happens before the lock is taken.
            var token = this.cancellationTokenSource.Token;
            var sw = new Stopwatch();
            if(!token.IsCancellationRequested)
            {
                sw.Start();
                using(this.disposeHandler.Lock())
                {
                    this.client.Create(
                    token, id =>
                    {
                        // A null id means the client produced no session; the caller is still
                        // called back, with null, so it is not left waiting.
                        if(id != null)
                        {
                            var session = new MediaEndpointSupervisorSession(
                                client, id, aLocale, this.log, DestroySession);
                            this.sessions.Add(id, new Marked<MediaEndpointSupervisorSession>(aMarker, session));
                            // Elapsed time covers the whole round trip, from before the Create
                            // request until this callback runs.
                            sw.Stop();
                            this.log.Write("CreateSession({0}) {1}ms\n", id, sw.ElapsedMilliseconds);
                            aCallback(session);
                        }
                        else
                        {
                            aCallback(null);
                        }
                    }, aLocale);
                }
                return;
            }
            log.Write("Attempted to create a session while the supervisor is winding down.");
        }
        private void DestroySession(string aId)
        {
            // The destroy result is discarded.
            this.client.Destroy(this.cancellationTokenSource.Token, session => { }, aId);
            // Removal goes through the client's scheduler rather than happening here, and Dispose
            // polls sessions.Count until these removals bring it to zero.
            this.client.Schedule(() => this.sessions.Remove(aId));
        }
        public void FetchTabs(Action<IEnumerable<string>> aCallback, string[] aLocale)
        {
            this.client.Assert();
            var sw = new Stopwatch();
            sw.Start();
            using(this.disposeHandler.Lock())
            {
                this.client.Tabs(
                this.cancellationTokenSource.Token, tabStr =>
                {
                    var result = new List<string>();
                    // Null or empty input yields an empty list rather than one empty entry; for
                    // example "a;b" becomes ["a", "b"].
                    if (!String.IsNullOrEmpty(tabStr))
                    {
                        result.AddRange(tabStr.Split(';'));
                    }
                    sw.Stop();
                    this.log.Write("FetchTabs: {0}ms\n", sw.ElapsedMilliseconds);
                    aCallback(result);
                }, aLocale);
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // This final step is deferred onto the client's scheduler and expects Cancel to
                // have been called and every session removed before it disposes the lock holder
                // and token source.
                Action disposeAction = delegate()
                {
                    this.client.Schedule(delegate()
                    {
                        Do.Assert(cancellationTokenSource.IsCancellationRequested);
                        Do.Assert(sessions.Count == 0, "Session count > 0");
                        disposeHandler.Dispose();
                        cancellationTokenSource.Dispose();
                    });
                };
                if(this.sessions.Count > 0)
                {
                    // A separate 500 ms timer bounds the wait; the shared token source cannot be
                    // used because it is already expected to be cancelled.
                    var tokenSource = new CancellationTokenSource();
                    var token = tokenSource.Token;
                    Task.Run(delegate()
                    {
                        tokenSource.CancelAfter(500);
                        // The count is polled every 10 ms; after 500 ms Do.Assert is called on
                        // each further pass, but the loop keeps waiting until the count reaches
                        // zero.
                        while(this.sessions.Count > 0)
                        {
                            if(token.IsCancellationRequested)
                                Do.Assert("Sessions did not clear up within the allotted time");
                            Task.Delay(10).Wait();
                        }
                        disposeAction();
                    }, tokenSource.Token);
                }
                else
                {
                    disposeAction();
                }
            }
        }
    }
}
