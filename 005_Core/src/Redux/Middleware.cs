/*
 * Given a store, returns a function that wraps the next Dispatcher in a new Dispatcher.
 */
using System;

namespace Redux
{
    public delegate Func<Dispatcher, Dispatcher> Middleware<TState>(IStore<TState> store);
}
