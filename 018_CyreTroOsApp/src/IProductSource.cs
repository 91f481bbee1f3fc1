namespace CyreTro.Os.App
{
    /// <summary>
    /// One source of a product, as listed in its source XML.
    /// </summary>
    public interface IProductSource
    {
        /// <summary>
        /// Position in the product's source list: the value SetSourceIndex takes.
        /// </summary>
        uint Index { get; }
        string Name { get; }
        string Type { get; }
        bool Visible { get; }
        string SystemName { get; }
    }
}
