namespace Core.Common.Redux
{
    using global::Redux;

    /// <summary>
    /// Dispatched once, after the app store is built and registered, so each reducer can reset its
    /// slice for a fresh start.
    /// </summary>
    public class PrepareForStartup : IAction
    {
    }
}
