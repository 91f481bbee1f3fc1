/*
 * Carries the action that was processed and the state it produced, both set only by the
 * constructor.
 */
namespace Redux
{
    public class StateChangedEventArgs<TState>
    {
        public StateChangedEventArgs(IAction action, TState resultingState)
        {
            Action = action;
            ResultingState = resultingState;
        }

        public IAction Action { get; private set; }

        public TState ResultingState { get; private set; }
    }
}
