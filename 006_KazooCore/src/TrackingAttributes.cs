namespace Kazoo.Core
{
    /// <summary>
    /// The keys of analytics event data.
    /// </summary>
    public static class TrackingAttributes
    {
        public const string Action = "Action";
    }
}
