namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the RalvivelObject
    /// </summary>
    public interface IRalvivelObject
    {
        /// <summary>
        /// Item and service identifiers plus the recognised object type, common to every item.
        /// </summary>
        string ItemId { get; }
        string ServiceId { get; }
        ERalvivelObjectType Type { get; }
    }
}
