/*
 * Drives Store<int> with a summing reducer to check the order in which middleware and the reducer
 * run, and what Dispatch returns. It also checks what subscribers, the events and the When
 * observables report, and that dispatches from several threads are all reduced and reported in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Redux;
using Xunit;

namespace Kazoo.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// The only action used here. It carries the amount to add.
        /// </summary>
        class Add : IAction
        {
            public Add(int amount) => Amount = amount;
            public int Amount { get; }
        }

        /// <summary>
        /// Adds an Add's amount to the state and leaves the state unchanged for any other action.
        /// </summary>
        static int Sum(int state, IAction action) => action is Add add ? state + add.Amount : state;

        [Fact]
        public void MiddlewareSeesEachActionFirstAndHandsOnWhatTheReducerGets()
        {
            var log = new List<string>();
            // Logs the incoming amount, then passes a new Add with twice that amount down the
            // chain. From here on the reducer sees the doubled action.
            Middleware<int> doubler = store => next => action =>
            {
                log.Add("middleware " + ((Add)action).Amount);
                return next(new Add(((Add)action).Amount * 2));
            };
            Middleware<int> outer = store => next => action =>
            {
                log.Add("outer");
                return next(action);
            };
            Reducer<int> reducer = (state, action) =>
            {
                log.Add("reducer " + ((Add)action).Amount);
                return Sum(state, action);
            };
            // Given as outer, then doubler, the log shows outer runs first. Dispatching Add(10)
            // reaches the reducer as Add(20), so the state becomes 1 + 20 = 21. Dispatch returns
            // the action that reached the reducer, which has Amount 20.
            var s = new Store<int>(reducer, 1, outer, doubler);

            var result = s.Dispatch(new Add(10));

            Assert.Equal(new[] { "outer", "middleware 10", "reducer 20" }, log);
            Assert.Equal(20, ((Add)result).Amount);
            Assert.Equal(21, s.GetState());
        }

        [Fact]
        public void SubscriberGetsTheCurrentStateThenEachNewOne()
        {
            var s = new Store<int>(Sum, 5);
            s.Dispatch(new Add(1));
            var seen = new List<int>();

            // Subscribing reports the current state 6 (5 + 1) at once. Add(2) then gives 8, and
            // Add(0) gives 8 again, because every dispatch is reported even when the state does
            // not change. Add(3) comes after the subscription is disposed, so it is not seen.
            using (s.Subscribe(seen.Add))
            {
                s.Dispatch(new Add(2));
                s.Dispatch(new Add(0));
            }
            s.Dispatch(new Add(3));

            Assert.Equal(new[] { 6, 8, 8 }, seen);
        }

        [Fact]
        public void EventsAndWhenObservablesReportEachActionWithItsResultingState()
        {
            var s = new Store<int>(Sum, 0);
            s.Dispatch(new Add(1));
            var events = new List<(IAction, int)>();
            var observed = new List<(IAction, int)>();
            var actions = new List<IAction>();
            // All four listeners are attached after the first dispatch, so each one sees only
            // Add(4), with resulting state 1 + 4 = 5.
            s.StateChanged += e => events.Add((e.Action, e.ResultingState));
            s.WhenStateChanged.Subscribe(e => observed.Add((e.Action, e.ResultingState)));
            s.ActionDispatched += actions.Add;
            // Both the event and the observable append to the same list, so the single dispatch
            // shows up twice.
            s.WhenActionDispatched.Subscribe(actions.Add);

            var add = new Add(4);
            s.Dispatch(add);

            Assert.Equal(new[] { ((IAction)add, 5) }, events);
            Assert.Equal(events, observed);
            Assert.Equal(new IAction[] { add, add }, actions);
        }

        [Fact]
        public void ConcurrentDispatchesAreEachReducedAndObservedInOrder()
        {
            var s = new Store<int>(Sum, 0);
            var seen = new List<int>();
            s.Subscribe(seen.Add);

            // Four workers each dispatch 500 times, 2000 in all. The subscriber first gets the
            // initial 0 and then every value from 1 to 2000 in order, so no reduction is lost and
            // no notification is reordered.
            Parallel.For(0, 4, _ =>
            {
                for (var i = 0; i < 500; ++i)
                {
                    s.Dispatch(new Add(1));
                }
            });

            Assert.Equal(2000, s.GetState());
            Assert.Equal(Enumerable.Range(0, 2001), seen);
        }
    }
}
