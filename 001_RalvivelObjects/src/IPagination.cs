namespace Ralvivel.Objects
{
    /// <summary>
    /// RalvivelObject interface of the Pagination. Pagination contains one content endpoint which can be paged and potentially
    /// used to review next and previous pages located as the children of one node of the tree.
    /// This resource is located inside Listing object next to the optional content Directory object.
    /// </summary>
    public interface IPagination
    {
        /// <summary>
        /// Either URL may be null when there is no next or previous page.
        /// </summary>
        string NextUrl { get; }
        string PrevUrl { get; }
        IPaginationDetails Details { get; }
    }
}
