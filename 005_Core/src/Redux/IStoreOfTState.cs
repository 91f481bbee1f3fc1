/*
 * Typed store that exposes its current state and reports dispatched actions and state changes both
 * as events and as observables; it is itself an observable of TState.
 */
using System;

namespace Redux
{
    public interface IStore<TState> : IStore, IObservable<TState>
    {
        TState GetState();

        event Action<IAction> ActionDispatched;

        event Action<StateChangedEventArgs<TState>> StateChanged;

        IObservable<IAction> WhenActionDispatched { get; }

        IObservable<StateChangedEventArgs<TState>> WhenStateChanged { get; }
    }
}
