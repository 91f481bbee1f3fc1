/*
 * Minimal store contract: dispatch an action and get an action back.
 */
namespace Redux
{
    public interface IStore
    {
        IAction Dispatch(IAction action);
    }
}
