namespace Kazoo.Core
{
    /// <summary>
    /// The analytics event names.
    /// </summary>
    public static class TrackingCategories
    {
        public const string StreamingServiceAction = "StreamingServiceAction";
    }
}
