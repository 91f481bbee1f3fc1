namespace Redux
{
    using System;
    using System.Reactive.Subjects;

    /// <summary>
    /// Holds the state and replaces it with the reducer's result for each action that gets through
    /// the middleware. The first middleware given sees an action first; whatever action it hands on
    /// is what the next one, and in the end the reducer, receives, and what it returns is what
    /// Dispatch returns.
    ///
    /// Dispatch may be called from any thread. Reducing and telling the listeners happen under one
    /// lock, so listeners see the states in the order they were made and never two at once. A
    /// listener that dispatches in turn does so on the same thread, within the lock.
    ///
    /// Subscribing to the store gives the current state at once, then each new state; the events and
    /// the When* observables report only what happens after they are joined.
    /// </summary>
    public class Store<TState> : IStore<TState>
    {
        private readonly object dispatchLock = new object();
        private readonly Reducer<TState> reducer;
        private readonly Dispatcher dispatcher;
        private readonly BehaviorSubject<TState> states;
        private readonly Subject<IAction> actions = new Subject<IAction>();
        private readonly Subject<StateChangedEventArgs<TState>> stateChanges = new Subject<StateChangedEventArgs<TState>>();

        public Store(Reducer<TState> reducer, TState initialState, params Middleware<TState>[] middleware)
        {
            this.reducer = reducer;
            this.states = new BehaviorSubject<TState>(initialState);

            Dispatcher dispatcher = this.Reduce;
            for (var i = middleware.Length - 1; i >= 0; --i)
            {
                dispatcher = middleware[i](this)(dispatcher);
            }

            this.dispatcher = dispatcher;
        }

        public event Action<IAction> ActionDispatched;

        public event Action<StateChangedEventArgs<TState>> StateChanged;

        public IObservable<IAction> WhenActionDispatched => this.actions;

        public IObservable<StateChangedEventArgs<TState>> WhenStateChanged => this.stateChanges;

        public IAction Dispatch(IAction action) => this.dispatcher(action);

        public TState GetState()
        {
            lock (this.dispatchLock)
            {
                return this.states.Value;
            }
        }

        /// <summary>
        /// Taken under the dispatch lock, so the observer's first state is the current one and no
        /// newer state can reach it ahead of that.
        /// </summary>
        public IDisposable Subscribe(IObserver<TState> observer)
        {
            lock (this.dispatchLock)
            {
                return this.states.Subscribe(observer);
            }
        }

        /// <summary>
        /// The end of the middleware chain.
        /// </summary>
        private IAction Reduce(IAction action)
        {
            lock (this.dispatchLock)
            {
                var state = this.reducer(this.states.Value, action);
                var change = new StateChangedEventArgs<TState>(action, state);

                this.states.OnNext(state);
                this.ActionDispatched?.Invoke(action);
                this.actions.OnNext(action);
                this.StateChanged?.Invoke(change);
                this.stateChanges.OnNext(change);
            }

            return action;
        }
    }
}
