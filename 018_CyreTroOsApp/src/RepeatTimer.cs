using System;
using System.Reactive;
using System.Reactive.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the action once a period, on a thread-pool thread, for as long as the latest value of
    /// aEnabled is true. The first run comes one period after it turns true; turning false stops
    /// the runs, and Dispose stops them for good.
    /// </summary>
    public class RepeatTimer : IDisposable
    {
        private readonly IDisposable iSubscription;

        public RepeatTimer(IObservable<bool> aEnabled, TimeSpan aPeriod, Action aAction)
        {
            iSubscription = aEnabled
                .DistinctUntilChanged()
                .Select(enabled => enabled ? Observable.Interval(aPeriod).Select(_ => Unit.Default) : Observable.Empty<Unit>())
                .Switch()
                .Subscribe(_ => aAction());
        }

        public void Dispose()
        {
            iSubscription.Dispose();
        }
    }
}
