namespace Kazoo.Core
{
    /// <summary>
    /// The values of a streaming service event's Action.
    /// </summary>
    public static class TrackingValuesStreamingService
    {
        public const string Logout = "Logout";
    }
}
