using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the poll at Start and then again one interval after each poll's task ends, on the
    /// timer the factory makes (a WatchableTimer polls on the watchable thread, a SafeTimer on the
    /// thread pool). Each Start hands the polls a fresh token, cancelled by Stop and Dispose.
    /// </summary>
    public class Poller : IPoller
    {
        private readonly object iLock = new object();
        private readonly TimeSpan iInterval;
        private readonly Func<CancellationToken, Task> iPoll;
        private readonly IOneShotTimer iTimer;
        private CancellationTokenSource iCancellation;

        public Poller(TimeSpan aInterval, Func<Action, IOneShotTimer> aTimerFactory, Func<CancellationToken, Task> aPoll)
        {
            iInterval = aInterval;
            iPoll = aPoll;
            iTimer = aTimerFactory(Poll);
        }

        public void Start()
        {
            lock (iLock)
            {
                if (iCancellation != null)
                {
                    return;
                }
                iCancellation = new CancellationTokenSource();
            }
            Poll();
        }

        public void Stop()
        {
            CancellationTokenSource cancellation;
            lock (iLock)
            {
                cancellation = iCancellation;
                iCancellation = null;
                iTimer.Cancel();
            }
            cancellation?.Cancel();
        }

        public void Check()
        {
            lock (iLock)
            {
                if (iCancellation == null)
                {
                    return;
                }
                iTimer.Cancel();
            }
            Poll();
        }

        public void Dispose()
        {
            Stop();
            iTimer.Dispose();
        }

        private void Poll()
        {
            CancellationToken token;
            lock (iLock)
            {
                if (iCancellation == null)
                {
                    return;
                }
                token = iCancellation.Token;
            }
            Task poll;
            try
            {
                poll = iPoll(token);
            }
            catch (Exception e)
            {
                poll = Task.FromException(e);
            }
            // The next poll is timed from the end of this one, whatever its outcome.
            poll.ContinueWith(t =>
            {
                lock (iLock)
                {
                    if (!token.IsCancellationRequested)
                    {
                        iTimer.FireIn(iInterval);
                    }
                }
            }, TaskScheduler.Default);
        }
    }
}
