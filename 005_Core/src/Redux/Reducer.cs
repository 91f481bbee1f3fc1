/*
 * Computes the next state from the previous state and an action.
 */
namespace Redux
{
    public delegate TState Reducer<TState>(TState previousState, IAction action);
}
