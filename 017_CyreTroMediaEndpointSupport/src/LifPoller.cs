/*
 * Repeatedly asks an IOAuthLoginHandler for a token for one device code until the handler reports
 * completion or failure, or until the poller is disposed. Between attempts it waits for a delay
 * that starts at the constructor's rate and grows by a fixed step on each SlowDown instruction,
 * while PollAgain keeps the current delay. Disposing cancels the shared token source, which is
 * passed to every handler call and also ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public class LifPoller : IDisposable
    {
        private const int kInitialRateMilliseconds = 1000;
        /// <summary>
        /// Added to the delay each time the handler answers SlowDown; e.g. starting at 1000 ms, two
        /// SlowDowns give 3000 ms for every later wait.
        /// </summary>
        private static int kSlowDownIncrement = 1000;

        private readonly IOAuthLoginHandler handler;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly int initialRate;

        public LifPoller(IOAuthLoginHandler handler, int initialRate = kInitialRateMilliseconds)
        {
            this.handler = handler;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.initialRate = initialRate;
        }

        public async Task<OAuthToken> Poll(string deviceCode)
        {
            // Kept across iterations, so increases add up for the whole life of this call.
            int sleepTimespan = initialRate;

            while (!cancellationTokenSource.IsCancellationRequested)
            {
                var result = await this.handler.PollForToken(deviceCode, cancellationTokenSource.Token);

                switch (result.Item1)
                {
                    case OAuth.EPollingInstruction.Complete:
                        return result.Item2;
                    case OAuth.EPollingInstruction.Failed:
                        throw new LifPollerException();
                    case OAuth.EPollingInstruction.SlowDown:
                        sleepTimespan += kSlowDownIncrement;
                        break;
                }

                await this.Sleep(sleepTimespan);
            }

            if (this.cancellationTokenSource.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            return null;
        }

        /// <summary>
        /// A subclass can override this to change or skip the wait between polls.
        /// </summary>
        protected virtual Task Sleep(int milliseconds)
        {
            return Task.Delay(milliseconds);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
            }
        }
    }
}
