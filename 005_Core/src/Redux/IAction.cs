namespace Redux
{
    /// <summary>
    /// Marks a class as an action that can be dispatched to a store. Actions carry data only; the
    /// reducers and middleware decide what they do.
    /// </summary>
    public interface IAction
    {
    }
}
