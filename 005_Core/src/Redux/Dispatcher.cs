/*
 * Delegate form of dispatch: it takes an action and returns an action.
 */
namespace Redux
{
    public delegate IAction Dispatcher(IAction action);
}
