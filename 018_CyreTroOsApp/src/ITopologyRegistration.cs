namespace CyreTro.Os.App
{
    /// <summary>
    /// A product in a room, as registered with its maker.
    /// </summary>
    public interface ITopologyRegistration
    {
        string ProductId { get; }
        string ManufacturerName { get; }
        string ModelName { get; }
        string ProductImageUri { get; }
        /// <summary>
        /// Name of the room the product stands in.
        /// </summary>
        string Room { get; }
    }
}
