namespace Ralvivel.Objects
{
    /// <summary>
    /// Description of the collection items
    /// </summary>
    public interface ICollectionDetails
    {
        /// <summary>
        /// Total size, page limit and start offset of the collection.
        /// </summary>
        uint Size { get; }
        uint Limit { get; } 
        uint Offset { get; }
    }
}
