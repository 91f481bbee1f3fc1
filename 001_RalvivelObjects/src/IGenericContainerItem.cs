namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the generic RalvivelObject that can be placed in another RalvivelObjects or Listing (browsable).
    /// </summary>
    public interface IGenericContainerItem : IRalvivelObject, IBrowsableRalvivelObject
    {
        /// <summary>
        /// Common title and URL shape for browsable container items.
        /// </summary>
        string Title { get; }
        string Url { get; }
    }
}
