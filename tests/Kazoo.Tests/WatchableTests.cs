/*
 * Tests the watchable primitives and the timing helpers used around them. Most tests create a
 * watchable inside a single Execute on the per-test TestWatchableThread, so every update runs on
 * that thread. A recorder writes each watcher callback as a string, and the whole sequence is
 * compared once Execute has returned. Timer, poller, watchdog and repeat tests rely on sleeps and
 * bounded spin waits, so their checks leave room for scheduling delays. Dispose disposes the
 * thread, which rethrows the first exception any scheduled action threw, so a throwing callback
 * fails its test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using Xunit;

namespace Kazoo.Tests
{
    public class WatchableTests : IDisposable
    {
        /// <summary>
        /// Upper bound for waits on an event that should come soon.
        /// </summary>
        private static readonly TimeSpan kWait = TimeSpan.FromSeconds(5);
        private readonly TestWatchableThread iThread = new TestWatchableThread();

        public void Dispose()
        {
            iThread.Dispose();
        }

        /// <summary>
        /// One class implements all three watcher interfaces; the unordered and ordered open and
        /// close calls record the same text. Calls is read only after Execute returns.
        /// </summary>
        private class Recorder<T> : IWatcher<T>, IUnorderedWatcher<T>, IOrderedWatcher<T>
        {
            public readonly List<string> Calls = new List<string>();

            public void ItemOpen(string aId, T aValue) => Calls.Add($"open {aId} {aValue}");
            /// <summary>
            /// The recorded update text leaves out the id.
            /// </summary>
            public void ItemUpdate(string aId, T aValue, T aPrevious) => Calls.Add($"update {aValue} from {aPrevious}");
            public void ItemClose(string aId, T aValue) => Calls.Add($"close {aValue}");
            public void UnorderedOpen() => Calls.Add("open");
            public void UnorderedInitialised() => Calls.Add("initialised");
            public void UnorderedAdd(T aItem) => Calls.Add($"add {aItem}");
            public void UnorderedRemove(T aItem) => Calls.Add($"remove {aItem}");
            public void UnorderedClose() => Calls.Add("close");
            public void OrderedOpen() => Calls.Add("open");
            public void OrderedInitialised() => Calls.Add("initialised");
            public void OrderedAdd(T aItem, uint aIndex) => Calls.Add($"add {aItem}@{aIndex}");
            public void OrderedMove(T aItem, uint aFrom, uint aTo) => Calls.Add($"move {aItem} {aFrom}->{aTo}");
            public void OrderedRemove(T aItem, uint aIndex) => Calls.Add($"remove {aItem}@{aIndex}");
            public void OrderedClose() => Calls.Add("close");
        }

        [Fact]
        public void WatcherIsOpenedUpdatedOnChangeOnlyAndClosed()
        {
            var recorder = new Recorder<int>();
            var results = new List<bool>();
            iThread.Execute(() =>
            {
                var watchable = new Watchable<int>(iThread, "volume", 1);
                watchable.AddWatcher(recorder);
                // Update returns true when the value changes; the second Update(2) returns false
                // and notifies no one. After RemoveWatcher closes with 2, the Update(3) reaches no
                // watcher.
                results.Add(watchable.Update(2));
                results.Add(watchable.Update(2));
                watchable.RemoveWatcher(recorder);
                watchable.Update(3);
            });
            Assert.Equal(new[] { "open volume 1", "update 2 from 1", "close 2" }, recorder.Calls);
            Assert.Equal(new[] { true, false }, results);
        }

        [Fact]
        public void UpdateOffTheWatchableThreadThrows()
        {
            var watchable = new Watchable<int>(iThread, "volume", 1);
            // The watchable may be constructed on the test thread, but Update is expected to check
            // the thread and throw.
            Assert.Throws<InvalidOperationException>(() => watchable.Update(2));
        }

        [Fact]
        public void UnorderedWatcherGetsHeldItemsThenChanges()
        {
            var recorder = new Recorder<string>();
            iThread.Execute(() =>
            {
                var devices = new WatchableUnordered<string>(iThread);
                // "a" is held before the watcher arrives, so it is delivered between open and
                // initialised.
                devices.Add("a");
                devices.AddWatcher(recorder);
                devices.Add("b");
                devices.Remove("a");
                // Removing an item that is not held produces no call, and RemoveWatcher closes
                // without removing the "b" still held.
                devices.Remove("x");
                devices.RemoveWatcher(recorder);
            });
            Assert.Equal(new[] { "open", "add a", "initialised", "add b", "remove a", "close" }, recorder.Calls);
        }

        [Fact]
        public void OrderedWatcherGetsIndexesOfAddMoveRemoveAndClear()
        {
            var recorder = new Recorder<string>();
            string[] values = null;
            iThread.Execute(() =>
            {
                var rooms = new WatchableOrdered<string>(iThread);
                rooms.Add("b", 0);
                // Inserting "a" at 0 pushes "b" to index 1, so the watcher opens with a@0 and b@1.
                rooms.Add("a", 0);
                rooms.AddWatcher(recorder);
                // Trace: [a,b] plus c at 2 gives [a,b,c]; moving c to 0 gives [c,a,b]; removing a
                // at index 1 gives [c,b]; Clear then removes b@1 and then c@0, from the end.
                rooms.Add("c", 2);
                rooms.Move("c", 0);
                rooms.Remove("a");
                values = rooms.Values.ToArray();
                rooms.Clear();
                rooms.RemoveWatcher(recorder);
            });
            Assert.Equal(new[] { "c", "b" }, values);
            Assert.Equal(new[]
            {
                "open", "add a@0", "add b@1", "initialised",
                "add c@2", "move c 2->0", "remove a@1",
                "remove b@1", "remove c@0", "close"
            }, recorder.Calls);
        }

        [Fact]
        public void CreateWatcherOnOrderedGetsAllItemsOnceThenAfterEachChangeUntilDisposed()
        {
            var seen = new List<string>();
            iThread.Execute(() =>
            {
                var rooms = new WatchableOrdered<string>(iThread);
                rooms.Add("a", 0);
                rooms.Add("b", 1);
                // The callback gets the full list once on creation ("a,b") and again after each
                // change ("b"); the Add after Dispose reaches it no more.
                var watcher = rooms.CreateWatcher(items => seen.Add(string.Join(",", items)));
                rooms.Remove("a");
                watcher.Dispose();
                rooms.Add("c", 0);
            });
            Assert.Equal(new[] { "a,b", "b" }, seen);
        }

        [Fact]
        public void ToObservableGivesCurrentValueThenChangesUntilUnsubscribed()
        {
            var seen = new List<string>();
            iThread.Execute(() =>
            {
                var name = new Watchable<string>(iThread, "name", "Kitchen");
                // Subscribing gives the current value at once; the update after the subscription
                // is disposed is not seen.
                var subscription = name.ToObservable().Subscribe(seen.Add);
                name.Update("Lounge");
                subscription.Dispose();
                name.Update("Den");
            });
            Assert.Equal(new[] { "Kitchen", "Lounge" }, seen);
        }

        [Fact]
        public void BindingRunsOnOpenAndUpdateAndStopsWhenDisposed()
        {
            var seen = new List<bool>();
            iThread.Execute(() =>
            {
                var standby = new Watchable<bool>(iThread, "standby", false);
                // The binding calls its action with the initial value and then with each update,
                // until it is disposed.
                var binding = new Binding<bool>(standby, seen.Add);
                standby.Update(true);
                binding.Dispose();
                standby.Update(false);
            });
            Assert.Equal(new[] { false, true }, seen);
        }

        [Fact]
        public void ScheduleWhenNotDisposedSkipsTheActionOnceDisposed()
        {
            var handler = new DisposeHandler();
            var ran = new List<string>();
            iThread.ScheduleWhenNotDisposed(handler, () => ran.Add("before"));
            // Wait after each schedule lets the action take its turn before the handler is
            // disposed or the list is read.
            iThread.Wait();
            handler.Dispose();
            iThread.ScheduleWhenNotDisposed(handler, () => ran.Add("after"));
            iThread.Wait();
            Assert.Equal(new[] { "before" }, ran);
        }

        [Fact]
        public void CancellationTokenTrackerCancelsOnlyWhenAsked()
        {
            var tracker = new CancellationTokenTracker<string>();
            CancellationToken kept = tracker.Register("a");
            CancellationToken cancelled = tracker.Register("b");
            Assert.True(tracker.TryRemove("a"));
            // callCancel cancels the token as it is removed; the plain TryRemove leaves its token
            // uncancelled, and removing "b" a second time returns false.
            Assert.True(tracker.TryRemove("b", callCancel: true));
            Assert.False(tracker.TryRemove("b"));
            Assert.False(kept.IsCancellationRequested);
            Assert.True(cancelled.IsCancellationRequested);
        }

        [Fact]
        public void TaskQueueRunsActionsInOrderAndDrainsOnDispose()
        {
            var ran = new List<int>();
            var queue = new TaskQueue(new meldaTo.Log());
            for (int i = 0; i < 50; i++)
            {
                int n = i;
                queue.Enqueue(() => ran.Add(n));
                // After the 26th action (n is 25) a throwing action is queued, so the queue holds
                // 51 actions.
                if (n == 25)
                {
                    // A throwing action is logged; the ones after it still run.
                    queue.Enqueue(() => throw new InvalidOperationException());
                }
            }
            queue.Dispose();
            // Queued after Dispose; the expected list holds 0 to 49 in order and no -1.
            queue.Enqueue(() => ran.Add(-1));
            Assert.Equal(Enumerable.Range(0, 50), ran);
        }

        [Fact]
        public void WatchableTimerFiresOnceAfterABurstOnTheWatchableThread()
        {
            int fired = 0;
            bool onThread = false;
            var timer = new WatchableTimer(iThread, () =>
            {
                fired++;
                // Record turns a failed thread check into false, so the callback does not throw on
                // the thread and the test asserts the result itself.
                onThread = Record(iThread.Assert);
            });
            for (int i = 0; i < 10; i++)
            {
                // Ten calls in quick succession, each asking for 100 ms, are expected to fire
                // once.
                timer.FireIn(TimeSpan.FromMilliseconds(100));
            }
            // Waits up to 250 × 20 ms = 5 s for the first firing, then 300 ms more, long enough
            // for a second one to show, and Wait flushes anything still queued.
            for (int i = 0; i < 250 && Volatile.Read(ref fired) == 0; i++)
            {
                Thread.Sleep(20);
            }
            Thread.Sleep(300);
            iThread.Wait();
            Assert.Equal(1, fired);
            Assert.True(onThread);
        }

        [Fact]
        public void CancelledTimersDoNotFire()
        {
            int fired = 0;
            // SafeTimer takes milliseconds as a uint and WatchableTimer a TimeSpan; both are set
            // for 200 ms and cancelled before that, the watchable one on its own thread.
            var safe = new SafeTimer(() => Interlocked.Increment(ref fired));
            var watchable = new WatchableTimer(iThread, () => Interlocked.Increment(ref fired));
            safe.FireIn(200u);
            watchable.FireIn(TimeSpan.FromMilliseconds(200));
            safe.Cancel();
            iThread.Execute(watchable.Cancel);
            // Sleeping 300 ms passes both deadlines; Wait then runs anything a timer queued on the
            // thread.
            Thread.Sleep(300);
            iThread.Wait();
            Assert.Equal(0, fired);
        }

        [Fact]
        public void PollerPollsAtStartThenEachIntervalAndStopCancelsThePoll()
        {
            int polls = 0;
            CancellationToken secondToken = CancellationToken.None;
            var secondPoll = new ManualResetEventSlim(false);
            // Polls every 20 ms through watchable timers. The second poll returns a task that ends
            // only when its token is cancelled, so the poller stays inside that poll until Stop.
            var poller = new Poller(TimeSpan.FromMilliseconds(20), a => new WatchableTimer(iThread, a), token =>
            {
                if (Interlocked.Increment(ref polls) == 2)
                {
                    secondToken = token;
                    secondPoll.Set();
                    return Task.Delay(Timeout.Infinite, token);
                }
                return Task.CompletedTask;
            });
            iThread.Execute(poller.Start);
            Assert.True(secondPoll.Wait(kWait));
            poller.Stop();
            // Stop is expected to cancel the token of the poll in progress.
            Assert.True(secondToken.IsCancellationRequested);
            Thread.Sleep(100);
            // After 100 ms, far more than the interval, no third poll is expected to have started.
            Assert.Equal(2, polls);
            poller.Dispose();
        }

        [Fact]
        public void WatchdogElapsesOnceAfterSilenceOnly()
        {
            int elapsed = 0;
            using (var watchdog = new Watchdog(TimeSpan.FromMilliseconds(1000)))
            {
                watchdog.Elapsed += (s, e) => Interlocked.Increment(ref elapsed);
                watchdog.Start();
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(30);
                    // Five NotifyAlive calls about 30 ms apart, roughly 150 ms in all, keep the
                    // 1000 ms watchdog quiet.
                    watchdog.NotifyAlive();
                }
                Assert.Equal(0, elapsed);
                Assert.True(SpinWait.SpinUntil(() => elapsed > 0, kWait));
                // A further 1200 ms of silence, more than one period, is expected to bring no
                // second Elapsed.
                Thread.Sleep(1200);
                Assert.Equal(1, elapsed);
            }
        }

        [Fact]
        public void RepeatTimerRunsOnlyWhileEnabled()
        {
            int runs = 0;
            var enabled = new Subject<bool>();
            using (new RepeatTimer(enabled, TimeSpan.FromMilliseconds(20), () => Interlocked.Increment(ref runs)))
            {
                Thread.Sleep(50);
                // Nothing runs before the first true from the subject.
                Assert.Equal(0, runs);
                enabled.OnNext(true);
                SpinWait.SpinUntil(() => runs >= 2, kWait);
                enabled.OnNext(false);
                int stopped = runs;
                Thread.Sleep(100);
                // After false, one run already under way may still finish, so at most stopped + 1
                // runs are allowed.
                Assert.InRange(runs, 2, stopped + 1);
            }
        }

        [Fact]
        public void ResetCancelsTheOldTokenAndGivesAFreshOne()
        {
            var source = new ResetableCancellationTokenSource();
            CancellationToken first = source.Token;
            // Reset cancels the token handed out earlier, and Token then gives a new one that is
            // not cancelled.
            source.Reset();
            Assert.True(first.IsCancellationRequested);
            Assert.False(source.Token.IsCancellationRequested);
        }

        private static bool Record(Action aAssert)
        {
            try
            {
                aAssert();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
